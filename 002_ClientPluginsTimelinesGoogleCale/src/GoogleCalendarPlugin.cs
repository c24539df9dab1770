using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Configuration;
using Finkit.ManicTime.Shared.Resources;
using Finkit.ManicTime.Shared.Web;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Finkit.ManicTime.Shared.Plugins.Plugin]
    public class GoogleCalendarPlugin
    {
        /// <summary>
        /// The source type and the timeline type share one identifier.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string NAME_LABEL = "ManicTime.Plugin.GoogleCalendar.Name";

        /// <summary>
        /// Builds the Google Calendar timeline type and registers the activity entity factory the
        /// plugin depends on.
        /// </summary>
        public static TimelineType Create(ITranslator translator, IPluginService pluginService)
        {
            TimelineType timelineType = new TimelineType(
                TimelineTypeName, () => translator.GetTranslation("Plugin.Google.Calendar.DisplayName"), () => translator.GetTranslation("Plugin.Google.Calendar.Description"),
                a => a.TimelineType.GetDefaultDisplayName());

            // Every new timeline starts with the "Google Calendar" and "Calendar" labels, and its
            // display name falls back to the type's default name.
            timelineType.CreateTimeline = () =>
                new GoogleCalendarTimeline(
                    timelineType,
                    "Google Calendar",
                    "Calendar",
                    a => a.TimelineType.GetDefaultDisplayName());

            // Registers how SingleGroupActivity entities are constructed. This is done once, each
            // time Create runs.
            pluginService.RegisterActivityEntityFactory<SingleGroupActivity>(
                () => new SingleGroupActivity());            

            return timelineType;
        }
    }
}
