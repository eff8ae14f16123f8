using Finkit.ManicTime.Client.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// The wizard's strings. The names of the first two are its translation keys.
    /// </summary>
    public static class Local
    {
        public const string Timeline_Name_OutlookCalendar = "Outlook Calendar";
        public const string Timeline_DefaultName = "Outlook Calendar";
        public static readonly string Settings_DefaultUpdateInterval = TimelineDefaults.UpdateIntervalSeconds.ToString();
        public const string SourceTypeNames_OutlookCalendar = OutlookCalendarPlugin.SourceTypeName;
    }
}
