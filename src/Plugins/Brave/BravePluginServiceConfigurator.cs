using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.Brave;

public class BravePluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        // Singletons, so each retriever and the status provider keep one automation path for
        // every lookup.
        services.AddSingleton<IDocumentRetreiver, Brave89UrlRetreiver>();
        services.AddSingleton<IDocumentRetreiver, Brave92UrlRetreiver>();
        services.AddSingleton<IApplicationStatusProvider, Brave70ApplicationStatusProvider>();
    }
}
