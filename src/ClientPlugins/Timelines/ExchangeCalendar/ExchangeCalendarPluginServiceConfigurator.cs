/*
 * Registers the Exchange calendar plugin's services with the dependency injection container; all
 * are singletons, sharing one instance per container, except the wizard view model.
 */
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
            services.AddSingleton<Office365Credentials>();
            services.AddSingleton<Office365CalendarService>();
            // Transient, so each resolution creates a fresh view model instead of reusing one
            // instance's state.
            services.AddTransient<Wizard.AddExchangeCalendarSourceTimelineViewModel>();
            services.AddSingleton<ManicTime.Office365Calendar.DataAccessApi>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
        }
    }
}
