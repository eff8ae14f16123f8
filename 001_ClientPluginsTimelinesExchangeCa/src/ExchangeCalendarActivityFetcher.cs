using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Serves the activity list for a calendar timeline, reading entries from the online calendar
    /// on each enumeration.
    /// </summary>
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
            IPE iIpe,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
            this.ipe = iIpe;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // The service is called with the timeline id, so each timeline maps to one calendar;
            // the day range and culture come straight from the caller and settings.
            IEnumerable<CalendarItem> calendarItems = office365CalenderService.GetCalendarItems(timeline.Id, new DayRange(startDate, endDate), globalAppSettings.Culture);
            // OrderBy buffers every activity before yielding the first, so the list is sorted by
            // end time rather than in calendar order.
            var enumerable = calendarItems.Enumerate(
                () => timelineEntityFactory.Create<Group>(timeline),
                () => timelineEntityFactory.Create<Activity>(timeline)).OrderBy(a => a.EndTime);
            // Being an iterator, nothing is fetched until the caller starts enumerating, and each
            // new enumeration fetches again.
            foreach (var activity in enumerable)
{
                yield return activity;
}
        }
    }
}
