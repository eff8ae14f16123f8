/*
 * Loads Outlook calendar events for the day view on a background work item and returns at once.
 * Each timeline is cast to OutlookCalendarTimeline and imported for the caller's local time range.
 * Each timeline is reported on its own through onLoadComplete. A failure for one timeline is
 * logged and reported with a null result, and the loop goes on to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, Object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // All loading, including every onLoadComplete call, happens on the queued work item,
            // not on the calling thread.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var outlookTimeline = (OutlookCalendarTimeline)timeline;
                            // The setting is re-read for each timeline, so a change made during
                            // the loop affects later timelines.
                            var dayStartShift = globalAppSettings.GetSnapshot(null, false).GetDayStartShift();

                            // The caller's range is used as given; the day start shift is passed
                            // only as the last argument.
                            var events = OutlookCalendarImporter.GetEvents(
                                outlookTimeline.OutlookCalendars,
                                outlookTimeline.UseCategories,
                                () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(timeline),
                                () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(timeline),
                                fromLocalTime,
                                toLocalTime,
                                (TimeSpan)dayStartShift);

                            // Each call carries a single-entry dictionary holding this timeline's
                            // events and an empty folder array. If this callback throws, the catch
                            // below reports the same timeline again with the exception.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a,
                                a => new DayViewLoadResult(events, new Folder[]{}, null)),
                                null);
                        }
                        catch (Exception ex)
                        {
                            // An error is reported as a null result plus the exception, so the
                            // caller can tell which timeline failed.
                            ApplicationLog.WriteError(ex);
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a,
                                a => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    // Reached only for errors outside the per-timeline handler. It reports every
                    // timeline as failed, including any already delivered.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a,
                        a => (DayViewLoadResult) null), ex);
                }
            });
        }
    }
}
