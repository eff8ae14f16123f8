/*
 * Turns the calendar events that the service returns into ManicTime activities for one time
 * window. The call waits on the asynchronous fetch, then each calendar returned gets one new group
 * from createGroup. Each kept event of that calendar becomes an activity from createActivity that
 * points to that group. Timed events are clipped to from..to, while all-day events span the whole
 * window. The activities from every calendar are flattened into one array.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {

        private readonly GoogleCalendarService calendarService;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
        {
            calendarService = googleCalendarService;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            // .Result blocks the calling thread until the fetch ends, and a faulted task throws an
            // AggregateException here.
            return calendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(calendar =>
            {
                // One group per calendar, shared by every activity built from that calendar's
                // events.
                Group group = createGroup();
                group.SourceId = calendar.Id;
                group.Color = calendar.Color;
                group.DisplayName = calendar.Title;
                group.DisplayKey = group.DisplayName;
                // Kept events are all-day ones, or timed ones that overlap from..to.
                return calendar.CalendarEvents
                    .Where(calendarEvent => calendarEvent.IsAllDay
                        || (calendarEvent.StartTime.DateTime < to && calendarEvent.EndTime.DateTime > from))
                    .Select(calendarEvent =>
                    {
                        Activity activity = createActivity();
                        // Joins the group's GroupId and the event Id with a slash, so GroupId g
                        // and event e give "g/e".
                        activity.SourceId = $"{group.GroupId}/{calendarEvent.Id}";
                        // The location is appended in parentheses only when it is non-empty:
                        // "Standup" at "Room 2" gives "Standup (Room 2)", and with no location it
                        // gives "Standup".
                        activity.DisplayName = $"{calendarEvent.Summary}{((!string.IsNullOrEmpty(calendarEvent.Location)) ? $" ({calendarEvent.Location})" : "")}";
                        string description = calendarEvent.Description;
                        activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);
                        activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);
                        activity.Group = group;
                        if (calendarEvent.IsAllDay)
                        {
                            // An all-day event takes the requested window, not its own dates, and
                            // is marked inactive.
                            activity.StartTime = from;
                            activity.EndTime = to;
                            activity.IsActive = false;
                        }
                        else
                        {
                            // Clips the event to the window. For a 9:00–17:00 window, an
                            // 8:00–10:00 event becomes 9:00–10:00.
                            activity.StartTime = (from > calendarEvent.StartTime.DateTime) ? from : calendarEvent.StartTime.DateTime;
                            activity.EndTime = (to < calendarEvent.EndTime.DateTime) ? to : calendarEvent.EndTime.DateTime;
                        }
                        return activity;
                    });
            }).ToArray();
        }
    }
}
