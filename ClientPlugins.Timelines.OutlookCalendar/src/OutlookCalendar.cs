/*
 * Holds one selected calendar: its display name, a color value and its Outlook identifier.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendar
    {
        public string Name { get; set; }
        public int Color { get; set; }
        public string OutlookCalendarId { get; set; }
    }
}
