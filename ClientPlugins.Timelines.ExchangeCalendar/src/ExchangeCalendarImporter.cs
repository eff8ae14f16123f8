/*
 * Turns a calendar timeline's events between from and to into ManicTime activities, using one of
 * two back ends. GetEvents reads the timeline's stored credentials. An email with an encrypted
 * password routes to the Exchange web service path. Otherwise an access token routes to the Office
 * 365 service. Each path hands its raw items to its own converter. Both converters put every
 * activity into one new group per call, keep an all-day item only when it starts at the shifted
 * day start, drop timed items outside the range, and build display names from subject, location
 * and categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// Each call creates fresh objects through the supplied factories. The password property is
        /// decrypted through decryptPassword only at call time.
        /// </summary>
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService,
            Func<String, String> decryptPassword, TimeSpan dayStartShift)
        {
            ManicTime.Office365Calendar.Models.CalendarItem[] calendarItems = null;
            Office365TimeZone timeSetting = null;

            // This branch is checked first, so a timeline that has both a password and an access
            // token always takes the Exchange web service path.
            if (timeline.Properties.TryGetValue(AddExchangeCalendarSourceTimelineViewModel.PropertyPassword, out var encryptPasswordProprty) &&
                timeline.Properties.TryGetValue(AddExchangeCalendarSourceTimelineViewModel.PropertyEmail, out var emailProperty))
            {
                // The query window is widened by one day on each side, so items that begin before
                // from or end after to are still fetched and can be filtered or trimmed below.
                var items = ExchangeCalendarService.GetCalendarItems((string) emailProperty, decryptPassword((String) encryptPasswordProprty), from.AddDays(-1), to.AddDays(1));
                return GetExchangeActivities(getNewActivity, getNewGroup, items.ToArray(), from, to, dayStartShift);
            }

            if (timeline.AccessToken != null)
            {
                // Result blocks until each task completes, so a failed request surfaces here as an
                // AggregateException rather than being awaited.
                calendarItems = office365CalenderService.GetCalendarItems(from.AddDays(-1), to.AddDays(1), timeline).Result;
                timeSetting = office365CalenderService.GetTimezoneSetting(timeline).Result;
                return Get365Activities(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift, timeSetting);
            }
            // Reached when the timeline has neither the email/password pair nor an access token.
            throw new Exception("Not enough credentials");
        }

        static Activity[] Get365Activities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItem[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift,
            Office365TimeZone timeZoneSetting)
        {
            // One group instance is shared by every activity this call returns.
            var group = getNewGroup();
            group.SourceId = "ExchangeCalendar";
            group.DisplayName = "ExchangeCalendar";
            group.Color = ColorHelper.RgbValuesToColor(222, 19, 31);
            group.DisplayKey = group.DisplayName;

            List<Activity> activities = new List<Activity>();
            // FindSystemTimeZoneById throws if the mailbox's time zone id is not known to the
            // local system.
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneSetting.TimeZone);

            for (int i = 0; i < calendarItems.Length; i++)
            {
                CalendarItem calendarItem = calendarItems[i];
                // An all-day item survives only if its start equals the shifted from, so it
                // appears on its own day and not on the neighbouring days fetched by the widened
                // query.
                if (calendarItem.IsAllDay &&
                    from.GetShiftedTime(dayStartShift) != calendarItem.Start.DateTime)
                    continue;
                var times = CalendarItemService.GetTimes(calendarItem, timeZone, from.GetShiftedTime(dayStartShift), to.GetShiftedTime(dayStartShift));
                // A null result from GetTimes means the timed item has no part inside the range.
                // All-day items skip this check.
                if (!calendarItem.IsAllDay && times == null)
                    continue;

                var activity = getNewActivity();
                activity.SourceId = calendarItem.Id;
                // For example, subject "Standup", location "Room 4" and categories Red and Blue
                // give "Standup (Room 4) [Red,Blue]". An empty location or empty category list
                // adds nothing.
                activity.DisplayName = calendarItem.Subject +
                                       (string.IsNullOrEmpty(calendarItem.Location?.DisplayName)
                                           ? ""
                                           : " (" + calendarItem.Location.DisplayName + ")") +
                                       (calendarItem.Categories != null && calendarItem.Categories.Count > 0 ? " [" + string.Join(",", calendarItem.Categories) + "]" : "");
                string details = calendarItem.Subject;
                activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(details);
                activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(details);


                if (calendarItem.IsAllDay)
                {
                    // All-day items cover the whole requested range and are marked inactive.
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    activity.StartTime = times.StartTime;
                    activity.EndTime = times.EndTime;
                }

                activity.Group = group;
                activities.Add(activity);
            }

            return activities.ToArray();
        }
        
        static Activity[] GetExchangeActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var group = getNewGroup();
            group.SourceId = "ExchangeCalendar";
            group.DisplayName = "ExchangeCalendar";
            group.Color = ColorHelper.RgbValuesToColor(222, 19, 31);
            group.DisplayKey = group.DisplayName;

            List<Activity> activities = new List<Activity>();

            for (int i = 0; i < calendarItems.Length; i++)
            {
                var calendarItem = calendarItems[i];
                // Here the start is converted with ToLocalTime before comparing it to the shifted
                // from.
                if (calendarItem.IsAllDayEvent &&
                    from.GetShiftedTime(dayStartShift) != calendarItem.Start.ToLocalTime())
                    continue;
                // As on the Office 365 path, a timed item that falls outside from..to is dropped.
                if (!calendarItem.IsAllDayEvent && (calendarItem.Start.ToLocalTime() >= to || calendarItem.End.ToLocalTime() <= from))
                    continue;

                var activity = getNewActivity();
                activity.SourceId = calendarItem.ItemId.Id;
                activity.DisplayName = calendarItem.Subject +
                                       (string.IsNullOrEmpty(calendarItem.Location)
                                           ? ""
                                           : " (" + calendarItem.Location + ")") +
                                       (calendarItem.Categories == null || calendarItem.Categories.Length == 0 ? "" : " [" + string.Join(",", calendarItem.Categories) + "]");

                string details = calendarItem.Subject;
                activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(details);
                activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(details);


                if (calendarItem.IsAllDayEvent)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    // The start and end are clamped to the range. With from 09:00, to 17:00 and an
                    // item from 08:00 to 10:00, the activity runs from 09:00 to 10:00.
                    activity.StartTime = from > calendarItem.Start.ToLocalTime() ? from : calendarItem.Start.ToLocalTime();
                    activity.EndTime = to < calendarItem.End.ToLocalTime() ? to : calendarItem.End.ToLocalTime();
                }

                activity.Group = group;
                activities.Add(activity);
            }

            return activities.ToArray();
        }
    }
}
