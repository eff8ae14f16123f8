/*
 * Defines a Timeline subclass that keeps its calendar id, display color and token state in the
 * inherited Properties bag instead of in fields of its own. Each setter writes under a key equal
 * to the property name. Each getter reads that same key back through GetPropertyValueOrDefault.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            // The literal key equals nameof(Color), so all six properties follow the same
            // name-as-key rule.
            get => GetPropertyValueOrDefault<int>("Color");
            set => Properties["Color"] = value;
        }

        public string AccessToken
        {
            get => GetPropertyValueOrDefault<string>(nameof(AccessToken));
            set => Properties[nameof(AccessToken)] = value;
        }
        public int[] SerializedTokenCache
        {
            get => GetPropertyValueOrDefault<int[]>(nameof(SerializedTokenCache));
            set => Properties[nameof(SerializedTokenCache)] = value;
        }
        /// <summary>
        /// The expiry is stored as a string, so it has to be parsed before it can be compared as a
        /// time.
        /// </summary>
        public string ValidUntilUtc
        {
            get => GetPropertyValueOrDefault<string>(nameof(ValidUntilUtc));
            set => Properties[nameof(ValidUntilUtc)] = value;
        }
        /// <summary>
        /// Records which serializer produced SerializedTokenCache, so a reader can choose the
        /// matching deserializer.
        /// </summary>
        public string SerializedTokenCacheFormat
        {
            get => GetPropertyValueOrDefault<string>(nameof(SerializedTokenCacheFormat));
            set => Properties[nameof(SerializedTokenCacheFormat)] = value;
        }
        public string ExchangeCalendarId
        {
            get => GetPropertyValueOrDefault<string>(nameof(ExchangeCalendarId));
            set => Properties[nameof(ExchangeCalendarId)] = value;
        }

        /// <summary>
        /// Adds no state beyond the Properties entries above, and every argument goes straight to
        /// the Timeline base constructor.
        /// </summary>
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
