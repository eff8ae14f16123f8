/*
 * Registers the plugin's services in the dependency injection container. The calendar service,
 * activity fetcher, day-view loader and importer are singletons, so each one is shared. The
 * add-timeline view model is transient.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        private readonly PluginContext pluginContext;

        public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
        {
            this.pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // The calendar service is built here from the plugin's content directory, and this one
            // instance is registered for everyone who asks.
            services.AddSingleton(new GoogleCalendarService(pluginContext.ContentDir));
            services.AddSingleton<GoogleCalendarActivityFetcher>();
            services.AddSingleton<GoogleCalendarDayViewLoader>();
            // The importer takes the calendar service from the container.
            services.AddSingleton<GoogleCalendarImporter>();
            // Transient, so each resolution gives a new view model.
            services.AddTransient<AddGoogleCalendarTimelineViewModel>();
        }

    }
}
