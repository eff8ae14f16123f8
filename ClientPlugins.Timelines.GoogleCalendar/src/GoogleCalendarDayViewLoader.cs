/*
 * Loads Google Calendar events for the day view on a worker thread, querying the importer once per
 * timeline for the whole requested range. Each timeline's outcome goes to the callback separately
 * as a one-entry dictionary. The callback can therefore run several times per load, and it runs on
 * the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure for one timeline is reported with a null result, and the loop
                        // moves on to the next timeline. An exception thrown by the success
                        // callback itself also lands here.
                        try
                        {
                            // The result carries an empty folder array, and the callback's null
                            // exception argument marks success.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(_googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)a).TimelineKey, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline), ((GoogleCalendarTimeline)a).CalendarsToShow, fromLocalTime, toLocalTime), new Folder[0], null)), null);
                        }
                        catch (Exception exception)
                        {
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), exception);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Reached only if iterating the keys or an error callback throws. It then
                    // reports every timeline with a null result, including ones already reported.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), exception);
                }
            });
        }
    }
}
