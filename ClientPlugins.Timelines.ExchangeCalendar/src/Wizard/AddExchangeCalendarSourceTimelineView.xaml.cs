/*
 * Code-behind for a WPF wizard view, whose only work is loading the XAML-defined layout through
 * InitializeComponent when the control is constructed.
 */
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Helpers;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
