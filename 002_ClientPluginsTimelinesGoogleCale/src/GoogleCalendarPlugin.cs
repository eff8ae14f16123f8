using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Plugins.Activities;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {

        /// <summary>
        /// Source and timeline type share one value.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string PluginNameKey = "ManicTime.Plugin.GoogleCalendar.Name";

    }
}
