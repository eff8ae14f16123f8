/*
 * Loads Exchange calendar events for the day view on a queued background work item and reports the
 * outcome through a callback. Each timeline key is read with one
 * ExchangeCalendarImporter.GetEvents call covering the whole local time range. That call uses the
 * day start shift from settings, and the events are wrapped in a DayViewLoadResult that has no
 * folders. The timestamp values in the input dictionary are never read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE ipe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarDayViewLoader(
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

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, 
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns right after queueing. onLoadComplete is invoked from inside the
            // queued delegate, so callers should not assume it runs on their own thread.
            ThreadHelper.QueueUserWorkItem(delegate
            {
                try
                {
                    var dayStartShift = (TimeSpan)globalAppSettings.GetSnapshot().GetDayStartShift();

                    var result = new Dictionary<Timeline, DayViewLoadResult>();
                    // A timeline that is not an ExchangeCalendarTimeline fails the cast. The cast
                    // runs inside the try, so it aborts the whole batch, not just that timeline.
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // The fetcher splits its range into separate days, but here the full
                        // fromLocalTime to toLocalTime range goes to the importer in a single
                        // call.
                        var enumerable = ExchangeCalendarImporter.GetEvents((ExchangeCalendarTimeline)timeline,
                            () => timelineEntityFactory.Create<Group>(timeline),
                            () => timelineEntityFactory.Create<Activity>(timeline),
                            fromLocalTime, toLocalTime, office365CalenderService, ipe.Decrypt, dayStartShift);

                        // ToArray forces enumeration here, inside the try. Any error raised while
                        // the events are read is therefore caught below, rather than surfacing
                        // later in the caller.
                        var dayViewActivities = enumerable.ToArray();

                        var dayViewLoadResult = new DayViewLoadResult(dayViewActivities, new Folder[0], null);
                    
                        result.Add(timeline, dayViewLoadResult);
                    }

                    // Only reached if every timeline loaded; an exception is reported instead, with a
                    // null result for every timeline.
                    onLoadComplete(result, null);
                }
                catch (Exception ex)
                {
                    // The failure dictionary has the same keys as the input, so callers can still
                    // find each timeline they passed in.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
