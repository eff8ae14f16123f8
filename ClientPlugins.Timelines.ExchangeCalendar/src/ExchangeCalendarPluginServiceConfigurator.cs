/*
 * Registers the services this plugin resolves from dependency injection. The authentication,
 * credentials, calendar service, data access, fetcher and loader are each shared as one instance
 * per container.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ManicTime;
using ManicTime.Office365Calendar;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<Office365Credentials>();
            services.AddSingleton<Office365CalendarService>();
            services.AddSingleton<DataAccessApi>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
            // Transient, so every resolution yields a new view model instead of sharing one.
            services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
        }
    }
}
