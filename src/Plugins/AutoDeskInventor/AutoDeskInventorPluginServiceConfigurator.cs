/*
 * Registers InventorRetriever as a singleton IDocumentRetreiver, so one instance and its document
 * cache serve every lookup made through the service collection.
 */
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.AutoDeskInventor
{
    public class AutoDeskInventorPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // register our new retriever in the services collection
            services.AddSingleton<IDocumentRetreiver, InventorRetriever>();
        }
    }
}
