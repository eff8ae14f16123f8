using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ManicTime.GoogleCalendar
{
    /// <summary>
    /// Reads the signed-in user's calendars through the Google Calendar API, every page of each
    /// list.
    /// </summary>
    public static class GoogleApiService
    {
        public static async Task<CalendarList> GetCalendarListAsync(CalendarService service)
        {
            var calendarList = new CalendarList { Items = new List<CalendarListEntry>() };
            string pageToken = null;
            do
            {
                var request = service.CalendarList.List();
                request.PageToken = pageToken;
                var page = await request.ExecuteAsync().ConfigureAwait(false);
                foreach (var entry in page.Items ?? new List<CalendarListEntry>())
                    calendarList.Items.Add(entry);
                pageToken = page.NextPageToken;
            } while (pageToken != null);
            return calendarList;
        }

        /// <summary>The calendar colours by colour id.</summary>
        public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service)
        {
            var colors = await service.Colors.Get().ExecuteAsync().ConfigureAwait(false);
            return colors.Calendar;
        }

        /// <summary>
        /// One group per asked calendar, with its summary as title, its colour from the palette
        /// by its colour id, and its events between from and to, recurring ones expanded.
        /// </summary>
        public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to, string[] calendarIds,
            IDictionary<string, ColorDefinition> colors)
        {
            var groups = new List<CalendarEventGroup>();
            foreach (var calendarId in calendarIds)
            {
                var calendar = await service.CalendarList.Get(calendarId).ExecuteAsync().ConfigureAwait(false);
                var events = new List<CalendarEvent>();
                string pageToken = null;
                do
                {
                    var request = service.Events.List(calendarId);
                    request.TimeMinDateTimeOffset = new DateTimeOffset(from);
                    request.TimeMaxDateTimeOffset = new DateTimeOffset(to);
                    request.SingleEvents = true;
                    request.PageToken = pageToken;
                    var page = await request.ExecuteAsync().ConfigureAwait(false);
                    events.AddRange((page.Items ?? new List<Event>()).Select(ToCalendarEvent));
                    pageToken = page.NextPageToken;
                } while (pageToken != null);

                groups.Add(new CalendarEventGroup
                {
                    Id = calendarId,
                    Title = calendar.Summary,
                    Color = ColorHelper.ToArgb(colors[calendar.ColorId].Background),
                    CalendarEvents = events.ToArray()
                });
            }
            return groups.ToArray();
        }

        private static CalendarEvent ToCalendarEvent(Event calendarEvent) => new CalendarEvent
        {
            Id = calendarEvent.Id,
            Summary = calendarEvent.Summary,
            Location = calendarEvent.Location,
            Description = calendarEvent.Description,
            IsAllDay = calendarEvent.Start.DateTimeRaw == null,
            StartTime = ToLocalTime(calendarEvent.Start),
            EndTime = ToLocalTime(calendarEvent.End)
        };

        /// <summary>A date alone is local midnight of that date.</summary>
        private static DateTimeOffset ToLocalTime(EventDateTime time) => time.DateTimeRaw != null
            ? DateTimeOffset.Parse(time.DateTimeRaw, CultureInfo.InvariantCulture).ToLocalTime()
            : new DateTimeOffset(DateTime.ParseExact(time.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture));
    }
}
