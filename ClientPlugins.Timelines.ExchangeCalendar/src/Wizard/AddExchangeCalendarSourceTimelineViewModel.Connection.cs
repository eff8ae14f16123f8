using System;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
    {
        /// <summary>
        /// Property names under which an older timeline keeps its mailbox address and its encrypted
        /// password, for Exchange Web Services.
        /// </summary>
        public const string PropertyEmail = "Email";
        public const string PropertyPassword = "Password";

        /// <summary>
        /// False until the connection check has passed. Then the new or edited timeline takes the
        /// page's title, interval and colour and the shared credentials, and goes into the state.
        /// </summary>
        private bool IsConnectionValid()
        {
            if (!IsAuthSuccess)
                return false;

            var timeline = State.EditedTimeline == null
                ? (ExchangeCalendarTimeline)_timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.SourceTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName)
                : (ExchangeCalendarTimeline)State.EditedTimeline;
            timeline.DisplayName = Title;
            timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
            timeline.Color = GetTimelineColorCode();
            timeline.AccessToken = _credentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
            timeline.SerializedTokenCache = _credentials.SerializedTokenCache?.Select(a => (int)a).ToArray();
            timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);
            return true;
        }
    }
}
