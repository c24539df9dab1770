/*
 * Registers MsProjectRetriever as the IDocumentRetreiver service in the dependency injection
 * container.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.MsProject;

public class MsProjectPluginServiceConfigurator:ManicTime.IServiceConfigurator
{
	public void ConfigureServices(IServiceCollection services)
	{
		// As a singleton, one instance and its per-process cache are reused for every resolution
		// from this container.
		services.AddSingleton<IDocumentRetreiver, MsProjectRetriever>();
	}
}
