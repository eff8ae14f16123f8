/*
 * Registers FileExplorerRetriever with dependency injection as the IDocumentRetreiver
 * implementation.
 */
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime;
namespace Plugins.FileExplorer;

public class FileExplorerPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices( IServiceCollection services )
    {
        // With a singleton lifetime, the container builds one instance and reuses it for every
        // resolution.
        services.AddSingleton<IDocumentRetreiver, FileExplorerRetriever>();
    }
}
