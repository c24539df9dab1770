/*
 * Registers an Outlook calendar timeline type with the host's timeline and source registries, and
 * sets up the dependency-injection services the registration constructor receives. The
 * configurator adds the day-view loader, activity fetcher and wizard view model to the container.
 * The plugin constructor then hands them to the registries under the shared type name. Each
 * timeline instance stores its calendar list and category flag in its Properties dictionary.
 * Missing values are filled with defaults on first read.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    using ClientPlugins.Timelines.OutlookCalendar.Wizard;
    using Microsoft.Extensions.DependencyInjection;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows;
    using ManicTime;
    using Finkit.ManicTime.Common.TimelineProperties;
    using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
    using Timeline = Finkit.ManicTime.Plugins.Timelines.Timeline;


    [Plugin]
    public class OutlookCalendarPlugin
    {
        internal const string SourceNameResourceKey = "ManicTime.Plugin.OutlookCalendar.Name";

        /// <summary>
        /// The source type name and the timeline type name hold the same string.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        /// <summary>
        /// Registers the Outlook calendar timeline type with its factories, day-view loader,
        /// add-timeline wizard, activity fetcher and source type.
        /// </summary>
        public OutlookCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, OutlookCalendarDayViewLoader loader, OutlookCalendarActivityFetcher activityFetcher, Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel)
        {
            // The name is passed as a lambda, so the translation is looked up each time the name
            // is asked for, not once at registration.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(SourceNameResourceKey))
                                .WithAllowMultipleInstances(true);
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Each call builds a new timeline whose default display name comes from the registered
            // timeline type.
            timelineTypeRegistry.RegisterTimelineFactory<OutlookCalendarTimeline>(TimelineTypeName, () =>
                new OutlookCalendarTimeline(timelineType, SourceTypeName, "ManicTime.Plugin.OutlookCalendar.DefaultDisplayNameFormat", t => t.TimelineType.GetDefaultDisplayName()));
            // Entities created for timelines of this type are SingleGroupActivity instances.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());
            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddOutlookCalendarSourceTimelineViewModel);
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, activityFetcher);
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(SourceNameResourceKey), 20));
        }
    }

    public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // As singletons, one instance of each is shared by every consumer that resolves it,
            // including the plugin constructor.
            services.AddSingleton<OutlookCalendarDayViewLoader>();
            services.AddSingleton<OutlookCalendarActivityFetcher>();
            // Transient, so each wizard opening gets a fresh view model.
            services.AddTransient<AddOutlookCalendarSourceTimelineViewModel>();
        }
    }

    /// <summary>
    /// A plain record for one chosen calendar, stored as an element of the timeline's
    /// OutlookCalendars property.
    /// </summary>
    public class OutlookCalendar
    {
        public string Name { get; set; }

        public int Color { get; set; }

        public string OutlookCalendarId { get; set; }
    }

    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            get
            {
                // When nothing is stored yet, a new empty list is written back through the setter.
                // Later reads then return that same instance, and items added to it stay in
                // Properties.
                var value = this.GetPropertyValueOrDefault<List<OutlookCalendar>>(OutlookCalendarPropertyNames.OutlookCalendars);
                if (value == null)
                {
                    value = OutlookCalendars = new List<OutlookCalendar>();
                }
                return value;
            }
            set
            {
                // Storing null is allowed; the next read replaces it with a fresh empty list.
                Properties[OutlookCalendarPropertyNames.OutlookCalendars] = value;
            }
        }

        public bool UseCategories
        {
            get
            {
                // A nullable read tells an absent value apart from a stored false.
                var useCategories = this.GetPropertyValueOrDefault<bool?>(OutlookCalendarPropertyNames.UseCategories);
                if (useCategories.HasValue)
                {
                    return useCategories.Value;
                }

                // An absent value defaults to true and is written back, so the property exists in
                // Properties after the first read.
                return UseCategories = true;
            }
            set
            {
                Properties[OutlookCalendarPropertyNames.UseCategories] = value;
            }
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, System.Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
