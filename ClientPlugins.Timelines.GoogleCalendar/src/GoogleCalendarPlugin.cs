/*
 * Registers the Google Calendar timeline with the host when the plugin is constructed. It adds a
 * timeline factory, a timeline type that allows multiple instances, an Activity entity factory, a
 * day-view loader, an activity fetcher, a source type and an add-timeline view model factory. The
 * source type and timeline type share one name string, and every registration is keyed by that
 * string. The display names and the description are delegates, so translations are looked up each
 * time they are asked for.
 */
using System;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Activities;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {

        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string PluginNameKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext, GoogleCalendarDayViewLoader loader, Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel, GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
        {
            // The factory lambda captures this variable; it is assigned before any timeline is
            // created.
            TimelineType timelineType = null;

            // Each new timeline gets the registered type, its type name and "Google Calendar". Its
            // display name comes from the type's default display name.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, "Google Calendar", (timeline) => timeline.TimelineType.GetDefaultDisplayName()));

            timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginNameKey))
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimeline(timelineType);
            // The importer puts activities into one group per calendar.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new Activity());

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, googleCalendarActivityFetcher);
            // The source type reuses the plugin name translation and adds the help topic and a
            // translated description.
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameKey), HelpTopics.DisplayTabs)
                    .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                    .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.Description")));
            // The view model is passed as a factory, so the host creates it on demand.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddGoogleCalendarTimelineViewModel);
        }

    }
}
