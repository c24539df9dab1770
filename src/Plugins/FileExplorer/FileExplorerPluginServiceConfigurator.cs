/*
 * Registers FileExplorerRetriever as the IDocumentRetreiver implementation in a dependency
 * injection service collection.
 */
using Finkit.ManicTime.Shared;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;


namespace Plugins.FileExplorer;

public class FileExplorerPluginServiceConfigurator : IServiceConfigurator
{
	 public void ConfigureServices(IServiceCollection services)
    {
        // As a singleton, one instance is created and reused for every resolution from the built
        // provider.
        services.AddSingleton<IDocumentRetreiver, FileExplorerRetriever>();
    }
}
