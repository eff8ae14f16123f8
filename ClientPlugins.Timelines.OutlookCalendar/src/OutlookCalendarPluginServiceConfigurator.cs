using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        /// <summary>
        /// Singletons: one loader and one fetcher instance serve every timeline of this type; the
        /// wizard's view model is transient, fresh for each opening of the wizard.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<OutlookCalendarDayViewLoader>();
            services.AddSingleton<OutlookCalendarActivityFetcher>();
            services.AddTransient<AddOutlookCalendarSourceTimelineViewModel>();
        }
    }
}
