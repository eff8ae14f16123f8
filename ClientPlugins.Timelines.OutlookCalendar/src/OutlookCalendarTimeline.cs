/*
 * Keeps the timeline's chosen calendars, and whether to group by categories, in the base class's
 * property bag under string keys. Each getter writes its default back on the first read that finds
 * no value: an empty list for the calendars, and true for categories.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            get
            {
                var outlookCalendars = GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars");
                if (outlookCalendars == null)
                    outlookCalendars = OutlookCalendars = new List<OutlookCalendar>();
                return outlookCalendars;
            }
            set => Properties["OutlookCalendars"] = value;
        }
        public bool UseCategories
        {
            get
            {
                var useCategories = GetPropertyValueOrDefault<bool?>("UseCategories");
                if (!useCategories.HasValue)
                {
                    // With no stored value, categories are used, and that choice is saved so later
                    // reads return the same result.
                    UseCategories = true;
                    return true;
                }
                return useCategories.Value;
            }
            set => Properties["UseCategories"] = value;
        }
        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
