/*
 * Registers the Exchange calendar timeline with the host when the plugin is constructed. The
 * constructor creates one TimelineType and then uses the same type name to register a timeline
 * factory, an activity entity factory, a day view loader, an add-timeline view model factory, an
 * activity fetcher and a source type. Every collaborator arrives through the constructor, so the
 * type is ready only after all of them are registered.
 */
using System;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Client.Views.DayView;

namespace ClientPlugins.Timelines.ExchangeCalendar;

[Plugin]
public class ExchangeCalendarPlugin
{
    private const string nameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

    public ExchangeCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, ExchangeCalendarDayViewLoader loader, Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel, ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
    {
        // The display name is resolved through the translator each time it is requested. Multiple
        // instances allow several Exchange calendar timelines at once.
        var timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.GetTranslation(nameTranslationKey))
                            .WithAllowMultipleInstances(true);
        timelineTypeRegistry.RegisterTimeline(timelineType);
        // New timelines take their default display name from the registered type's translated
        // name.
        timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () =>
            new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.SourceTypeName, "ManicTime.Plugin.ExchangeCalendar.DefaultDisplayNameFormat", t => t.TimelineType.GetDefaultDisplayName.Invoke()));
        // Each entity on this timeline is created as a SingleGroupActivity.
        timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());
        sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, loader);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, createAddExchangeCalendarSourceTimelineViewModel);
        sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, exchangeCalendarActivityFetcher);
        // The source type carries the translated name, a help topic, a 32-pixel icon and a
        // translated description.
        sourceTypeRegistry.RegisterSourceType(new SourceType(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.GetTranslation(nameTranslationKey), 18)
                                                 .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                                                 .WithIcon32Path("Timelines/Images/ExchangeCalendar32.png")
                                                 .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description")));
    }
}
