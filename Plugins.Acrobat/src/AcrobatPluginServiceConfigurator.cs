using ManicTime;

using Microsoft.Extensions.DependencyInjection;

using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Acrobat
{
    /// <summary>
    /// Registers the Acrobat retriever as a singleton so the host can query it for documents.
    /// </summary>
    public class AcrobatPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDocumentRetreiver, AcrobatRetreiver>();
        }
    }
}
