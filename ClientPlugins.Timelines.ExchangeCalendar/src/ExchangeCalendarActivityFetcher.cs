/*
 * Loads Exchange calendar events for a range of day numbers and returns them as activities sorted
 * by end time. Each day in the range is read separately through
 * ExchangeCalendarImporter.GetEvents, using the day start shift from the global app settings. The
 * timeline entity factory supplies new groups and activities tied to the timeline, and ipe.Decrypt
 * is passed in as a delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE ipe;
        private readonly GlobalAppSettings globalAppSettings;
        
        public ExchangeCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPE ipe,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
            this.ipe = ipe;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // The importer reads one day at a time: each day runs from its shifted start to the
            // next day's shifted start, with the day start shift from settings.
            var dayStartShift = (TimeSpan)globalAppSettings.GetSnapshot().GetDayStartShift();
            var activities = new List<Activity>();
            // Both ends of the range are inclusive. For example, startDate 5 and endDate 7 make
            // three importer calls, and the last one ends at the shifted start of day 8.
            for (var d = startDate; d <= endDate; d++)
                activities.AddRange(ExchangeCalendarImporter.GetEvents((ExchangeCalendarTimeline)timeline,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    WindowsDayStartShiftHelper.AsStartDateTime(d, dayStartShift),
                    WindowsDayStartShiftHelper.AsStartDateTime(d + 1, dayStartShift),
                    office365CalenderService, ipe.Decrypt, dayStartShift));
            // OrderBy is a stable sort, so activities with equal end times keep their day order.
            // Because this method is an iterator, all days are fetched on the first MoveNext,
            // before any activity is yielded.
            var enumerable = activities.OrderBy(a => a.EndTime);
            foreach (var activity in enumerable)
{
                yield return activity;
}
        }
    }
}
