/*
 * Registers the Google Calendar timeline type and its services with the host when the plugin class
 * is constructed. The constructor builds the timeline type through the static Create. It then
 * hands the type, a timeline factory, the day-view loader, the add-timeline view-model factory,
 * the activity fetcher and the source type to the two registries. Create itself also registers how
 * SingleGroupActivity entities are made, so calling it has that side effect on pluginService.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Finkit.ManicTime.Shared.Plugins.Plugin]
    public class GoogleCalendarPlugin
    {
        /// <summary>
        /// The source type and the timeline type share the same name string, and the registrations
        /// below key the loader, fetcher and view-model factory by TimelineTypeName.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string NAME_LABEL = "ManicTime.Plugin.GoogleCalendar.Name";

        /// <summary>
        /// Registers the timeline type that Create builds, with its timeline factory, day-view
        /// loader, activity fetcher, add-timeline wizard and source type.
        /// </summary>
        public GoogleCalendarPlugin(ITranslator translator, IPluginService pluginService, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, GoogleCalendarDayViewLoader loader, GoogleCalendarActivityFetcher activityFetcher, Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel)
        {
            var timelineType = Create(translator, pluginService);
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // The factory delegates to the type's CreateTimeline, which Create sets, and casts the
            // result to GoogleCalendarTimeline.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => (GoogleCalendarTimeline)timelineType.CreateTimeline());
            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddGoogleCalendarTimelineViewModel);
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, activityFetcher);
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NAME_LABEL), 19)
                                                     .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                                                     .WithGetDescription(() => translator.GetTranslation("Plugin.Google.Calendar.Description")));
        }

        public static TimelineType Create(ITranslator translator, IPluginService pluginService)
        {
            TimelineType timelineType = new TimelineType(
                TimelineTypeName, () => translator.GetTranslation("Plugin.Google.Calendar.DisplayName"), () => translator.GetTranslation("Plugin.Google.Calendar.Description"),
                a => a.TimelineType.GetDefaultDisplayName());

            // The lambda captures timelineType, so every timeline it creates points back to this
            // same instance. The last argument derives a timeline's display name from its type's
            // default.
            timelineType.CreateTimeline = () =>
                new GoogleCalendarTimeline(
                    timelineType,
                    "Google Calendar",
                    "Calendar",
                    a => a.TimelineType.GetDefaultDisplayName());

            pluginService.RegisterActivityEntityFactory<SingleGroupActivity>(
                () => new SingleGroupActivity());            

            return timelineType;
        }
    }
}
