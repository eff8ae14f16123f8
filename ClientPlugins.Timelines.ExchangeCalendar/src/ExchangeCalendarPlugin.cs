/*
 * Registers the Exchange calendar timeline with the host when the plugin is constructed. The
 * timeline factory, timeline type, entity factory, day view loader, activity fetcher, source type
 * and add-timeline view model factory are all keyed by the same type name. Display names and
 * descriptions are supplied as lambdas, so translations are read when needed rather than at
 * registration.
 */
using System;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

#pragma warning disable 1591

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        private const string TranslationNameKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext, ExchangeCalendarDayViewLoader loader, Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel, ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
        {
            // Declared as null before the factory is registered. The factory lambda captures the
            // variable, not its value, so it sees the TimelineType assigned below, as long as it
            // is invoked after that assignment.
            TimelineType timelineType = null;

            timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants
                .TimelineTypeName, "Exchange Calendar", (timeline) => timeline.TimelineType.GetDefaultDisplayName()));

            // WithAllowMultipleInstances(true) lets a user add more than one timeline of this
            // type.
            timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.GetTranslation(TranslationNameKey))
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Each entity of this timeline is created as a SingleGroupActivity.
            timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, loader);
            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, exchangeCalendarActivityFetcher);
            // The source type is keyed by TimelineTypeName and uses a different translation key
            // for its name than the timeline type.
            sourceTypeRegistry.RegisterSourceType(new Finkit.ManicTime.Plugins.Timelines.SourceType(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendarV2.Name"), HelpTopics.DisplayTabs)
                    .WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path("Images/ExchangeCalendar32.png")
                    .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description")));
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, createAddExchangeCalendarSourceTimelineViewModel);
        }
    }
}
