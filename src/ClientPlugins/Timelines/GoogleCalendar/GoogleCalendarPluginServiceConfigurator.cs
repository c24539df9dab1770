/*
 * Registers the Google Calendar plugin's service, importer, day-view loader, activity fetcher and
 * wizard view model with the dependency injection container.
 */
using Microsoft.Extensions.DependencyInjection;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarPluginServiceConfigurator : ManicTime.IServiceConfigurator
    {
        private readonly PluginContext pluginContext;

        public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
        {
            this.pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // The service is built here with the plugin's content directory, and the container
            // hands out this one instance.
            services.AddSingleton(new GoogleCalendarService(pluginContext.ContentDir));
            services.AddSingleton<GoogleCalendarImporter>();
            services.AddSingleton<GoogleCalendarDayViewLoader>();
            services.AddSingleton<GoogleCalendarActivityFetcher>();
            // Transient, so each resolution yields a new wizard view model.
            services.AddTransient<Wizard.AddGoogleCalendarTimelineViewModel>();
        }
    }
}
