/*
 * Turns Google Calendar events into activities for a timeline, one shifted day at a time, from the
 * latest day back to the earliest. The day start shift from the global settings sets the bounds of
 * each day's query window. The importer builds groups and activities through factories bound to
 * the timeline, and the results stream out lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using ManicTime.GoogleCalendar;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
            // Runs from endDate down to startDate, so a start of 5 and an end of 7 fetch days 7, 6
            // and 5 in that order. If startDate exceeds endDate, nothing is yielded.
            for (var d = endDate; d >= startDate; --d)
            {
                // The window spans from the shifted start of day d to the shifted start of day
                // d+1, giving one query per day.
                var events = _googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).TimelineKey, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline), ((GoogleCalendarTimeline)timeline).CalendarsToShow, Finkit.ManicTime.Common.WindowsDayStartShiftHelper.AsStartDateTime(d, (TimeSpan)dayStartShift), Finkit.ManicTime.Common.WindowsDayStartShiftHelper.AsStartDateTime(d + 1, (TimeSpan)dayStartShift));

                // Sorting each day by descending end time puts the latest-ending events first
                // within that day.
                foreach (var ev in events.OrderByDescending(a => a.EndTime))
                {
                    yield return ev;
                }
            }
        }
    }
}
