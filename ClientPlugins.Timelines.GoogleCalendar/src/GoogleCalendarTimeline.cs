using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Each setting is stored in the base Properties bag under its own name.
    /// </summary>
    public class GoogleCalendarTimeline : Timeline
    {
        /// <summary>
        /// The key under which the timeline's sign-in token is stored.
        /// </summary>
        public string TimelineKey
        {
            get => GetPropertyValueOrDefault<string>(nameof(TimelineKey));
            set => Properties[nameof(TimelineKey)] = value;
        }

        /// <summary>
        /// The ids of the calendars whose events the timeline shows.
        /// </summary>
        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow));
            set => Properties[nameof(CalendarsToShow)] = value;
        }

        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
