using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {
        /// <summary>
        /// Key for the plugin's display name; the name text itself is resolved elsewhere.
        /// </summary>
        private const string PluginNameKey = "ManicTime.Plugin.OutlookCalendar.Name";
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        /// <summary>
        /// Shares its value with SourceTypeName, so source and timeline register under one type
        /// string.
        /// </summary>
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";
    }
}
