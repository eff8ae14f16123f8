using Microsoft.Extensions.DependencyInjection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Brave;

namespace ManicTime.Client.Plugins.Brave
{
    public class BravePluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // Keep in order of preference, when first fails, it continues with a new one
            services.AddSingleton<IDocumentRetreiver, Brave88UrlRetreiver>();
            services.AddSingleton<IDocumentRetreiver, Brave92UrlRetreiver>();
            services.AddSingleton<IDocumentRetreiver, Brave116UrlRetreiver>();

            // Status providers
            services.AddSingleton<IApplicationStatusProvider, Brave70ApplicationStatusProvider>();
            services.AddSingleton<IApplicationStatusProvider, BraveApplicationStatusProvider>();

            services.AddSingleton<IDocumentRetreiver, Brave89UrlRetreiver>();
        }
    }
}
