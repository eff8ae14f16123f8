/*
 * Registers the Outlook calendar timeline type and its source type with the host's registries when
 * the plugin is constructed. The constructor receives the day view loader, the activity fetcher
 * and the wizard view model factory by injection. It hands each of them to the source type
 * registry under the shared type name, so the host can load, fetch and add timelines of this kind.
 */
using System;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {
        private const string PluginNameKey = "ManicTime.Plugin.OutlookCalendar.Name";
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        /// <summary>
        /// Holds the same text as SourceTypeName, so the loader, fetcher and wizard registered
        /// under this key match the registered source type.
        /// </summary>
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext, OutlookCalendarDayViewLoader loader, Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel, OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
        {
            // The factory lambda captures this variable; it is assigned before any timeline is
            // created.
            TimelineType timelineType = null;

            // Each new timeline gets the generic type name "Outlook Calendar" and takes its
            // default display name from its own timeline type.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, "Outlook Calendar", (timeline) => timeline.TimelineType.GetDefaultDisplayName()));

            // The name is looked up through the translator each time it is asked for, not fixed
            // here; several timelines of this type may exist at once.
            timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginNameKey))
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimeline(timelineType);
            // The importer groups activities by category or subject, so an activity is a plain one.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new Activity());

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, outlookCalendarActivityFetcher);
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameKey), HelpTopics.DisplayTabs)
                    .WithHelpTopic(WebTopics.HelpAddOutlookTimeline)
                    .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.OutlookCalendar.Description")));
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddOutlookCalendarSourceTimelineViewModel);
        }
    }
}
