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
    /// <summary>
    /// Builds one group per calendar and one activity per kept event, for the period from..to.
    /// </summary>
    public class GoogleCalendarImporter
    {

        private readonly GoogleCalendarService calendarService;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
        {
            calendarService = googleCalendarService;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            // Blocks on the task with .Result, so this call waits until every calendar's events
            // are fetched.
            return (calendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result)
                .SelectMany((a =>
            {
                Group group = createGroup();
                group.SourceId = a.Id;
                group.Color = a.Color;
                group.DisplayName = a.Title;
                group.DisplayKey = group.DisplayName;
                // Kept events are all-day ones, or timed ones that overlap from..to.
                return a.CalendarEvents
                    .Where(b => b.IsAllDay
                        || (b.StartTime.DateTime < to && b.EndTime.DateTime > from))
                    .Select(b =>
                    {
                        Activity activity = createActivity();
                        // Prefixing the group id keeps the source id distinct when two calendars
                        // share an event id.
                        activity.SourceId = $"{group.GroupId}/{b.Id}";
                        activity.DisplayName = $"{b.Summary}{((!string.IsNullOrEmpty(b.Location)) ? $" ({b.Location})" : "")}";
                        string description = b.Description;
                        activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);
                        activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);
                        activity.Group = group;
                        if (b.IsAllDay)
                        {
                            // All-day events fill the whole requested period rather than their own
                            // dates, and are marked inactive.
                            activity.StartTime = from;
                            activity.EndTime = to;
                            activity.IsActive = false;
                        }
                        else
                        {
                            // Timed events are clipped to from..to; an event from 08:00 to 18:00
                            // queried for 09:00 to 17:00 becomes 09:00 to 17:00.
                            activity.StartTime = (from > b.StartTime.DateTime) ? from : b.StartTime.DateTime;
                            activity.EndTime = (to < b.EndTime.DateTime) ? to : b.EndTime.DateTime;
                        }
                        return activity;
                    });
            })).ToArray();
        }
    }
}
