/*
 * Lists the events of an Outlook calendar timeline one day at a time, walking from the end date
 * back to the start date. For each day it reads the day start shift and turns the day number into
 * a shifted start and end time. It then asks OutlookCalendarImporter for that window's events,
 * passing factories that create groups and activities bound to the timeline. Results are yielded
 * lazily, so each day's import runs only when the caller asks for more items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Lists the events from Outlook.
    /// </summary>
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings  globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Enumerates events for the given time interval. 
        /// </summary>
        /// <param name="timeline">Requested timeline.</param>
        /// <param name="startDate">Requested start date.</param>
        /// <param name="endDate">Requested end date.</param>
        /// <param name="query">Requested query.</param>
        /// <param name="defaultNodeBehavior">Default node behavior of the query.</param>
        /// <returns>Collection of events.</returns>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // The shift is read once per enumeration, so every day in this call uses the same day
            // boundaries.
            var dayStartShift = globalAppSettings.GetSnapshot(null, false).GetDayStartShift();
            // A timeline of any other type throws InvalidCastException here, on the first item
            // requested.
            var outlookTimeline = (OutlookCalendarTimeline) timeline;

            // Both ends are inclusive: startDate 10 and endDate 12 give days 12, 11, 10. If
            // startDate is after endDate, nothing is yielded.
            for (var day = endDate; day >= startDate; day--)
            {
                // The window runs from this day's shifted start to the next day's shifted start.
                var events = OutlookCalendarImporter.GetEvents(
                    outlookTimeline.OutlookCalendars,
                    outlookTimeline.UseCategories,
                    () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    WindowsDayStartShiftHelper.AsStartDateTime(day, (TimeSpan)dayStartShift),
                    WindowsDayStartShiftHelper.AsStartDateTime(day + 1, (TimeSpan)dayStartShift),
                    (TimeSpan)dayStartShift);
                
                // Sorting each day newest-first keeps the whole sequence roughly newest-first
                // across days.
                foreach (var e in events.OrderByDescending(a => a.EndTime))
                {
                    yield return e;
                }
            }
        }
    }
}
