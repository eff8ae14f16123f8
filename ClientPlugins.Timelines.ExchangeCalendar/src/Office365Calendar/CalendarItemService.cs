using System;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    public class CalendarItemTimes
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public static class CalendarItemService
    {
        /// <summary>
        /// The item's start and end, read in the zone the item names (in timeZone when it names
        /// none), as local times clipped to from..to; null when the item does not overlap from..to.
        /// </summary>
        public static CalendarItemTimes GetTimes(CalendarItem item, TimeZoneInfo timeZone, DateTime from, DateTime to)
        {
            var start = ToLocalTime(item.Start, timeZone);
            var end = ToLocalTime(item.End, timeZone);
            if (start >= to || end <= from)
                return null;

            return new CalendarItemTimes
            {
                StartTime = start < from ? from : start,
                EndTime = end > to ? to : end
            };
        }

        private static DateTime ToLocalTime(DateTimeTimeZone time, TimeZoneInfo timeZone)
        {
            var zone = string.IsNullOrEmpty(time.TimeZone) ? timeZone : TimeZoneInfo.FindSystemTimeZoneById(time.TimeZone);
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), zone, TimeZoneInfo.Local);
        }
    }
}
