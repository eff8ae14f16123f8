/*
 * Pairs a calendar folder with a check state for data binding. Each setter raises PropertyChanged
 * only when it receives a different value, so bound controls are not notified about assignments
 * that change nothing.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;

                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        private OutlookCalendarFolder _outlookCalendarFolder;
        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => _outlookCalendarFolder;
            set
            {
                // Uses the == of OutlookCalendarFolder; assigning an equal value raises no event.
                if (_outlookCalendarFolder == value)
                    return;

                _outlookCalendarFolder = value;
                OnPropertyChanged(nameof(OutlookCalendarFolder));
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts with an empty handler, so the event is never null, even with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
