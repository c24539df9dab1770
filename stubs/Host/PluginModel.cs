// Stands in for the host's plug-in model: configurators, plug-in attribute and context, the
// registries that plug-ins register with, and the host's part of loading a plug-in assembly.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Api;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext(string spec, string contentDir)
    {
        public string Spec { get; } = spec;

        public string ContentDir { get; } = contentDir;
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    /// <summary>
    /// The host's own translations are not part of the stand-in: a key translates to itself.
    /// </summary>
    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => key;
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string AuthenticationIssues = "help/authentication-issues";
    }

}

namespace Finkit.ManicTime.Common.TimelineProperties
{
    public static class OutlookCalendarPropertyNames
    {
        public const string OutlookCalendars = "OutlookCalendars";
        public const string UseCategories = "UseCategories";
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        public TimelineType(string spec, string name, Func<string> getName)
        {
            Spec = spec;
            Name = name;
            GetDefaultDisplayName = getName;
        }

        public TimelineType(string name, Func<string> getDisplayName, Func<string> getDescription, Func<Timeline, string> getTimelineDisplayName)
        {
            Name = name;
            GetDefaultDisplayName = getDisplayName;
            GetDescription = getDescription;
        }

        public string? Spec { get; }

        public string Name { get; }

        public Func<string> GetDefaultDisplayName { get; }

        public Func<string>? GetDescription { get; }

        public bool AllowMultipleInstances { get; private set; }

        public Func<Timeline>? CreateTimeline { get; set; }

        public TimelineType WithAllowMultipleInstances(bool allow)
        {
            AllowMultipleInstances = allow;
            return this;
        }
    }

    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;
        private string? _displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }

        public string TypeName { get; }

        public string GenericTypeName { get; }

        public ConcurrentDictionary<string, object> Properties { get; } = new();

        public string DisplayName
        {
            get => _displayName ?? _getDefaultDisplayName(this);
            set => _displayName = value;
        }

        public TimeSpan UpdateInterval { get; set; }

        public string? SourceTypeName { get; set; }

        public string? SourceAddress { get; set; }

        public long Timestamp { get; set; }

        /// <summary>
        /// Values read back from storage arrive as JSON and are read as the asked type.
        /// </summary>
        public T GetPropertyValueOrDefault<T>(string key)
        {
            if (!Properties.TryGetValue(key, out var value))
                return default!;
            if (value is JsonElement json)
                return json.Deserialize<T>()!;
            return value is T typed ? typed : default!;
        }
    }

    public class SourceType(string name, Func<string> getName, int order)
    {
        public string Name { get; } = name;
        public Func<string> GetName { get; } = getName;
        public int Order { get; } = order;
        public string? HelpTopic { get; private set; }
        public string? Icon32Path { get; private set; }
        public Func<string>? GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string path)
        {
            Icon32Path = path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline;
        void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> factory);
    }

    public interface ISourceTypeRegistry
    {
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> factory);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);
        void RegisterSourceType(SourceType sourceType);
    }

    public interface IPluginService
    {
        void RegisterActivityEntityFactory<T>(Func<T> factory) where T : Activity;
    }

    public interface ITimelineFactory
    {
        Timeline Create(string timelineTypeName, string description);
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }

    /// <summary>
    /// What the plug-ins registered with the host, by type name.
    /// </summary>
    public class PluginRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, IPluginService, ITimelineFactory, ITimelineEntityFactory
    {
        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
        public Dictionary<string, Func<Activity>> TimelineEntityFactories { get; } = new();
        public Dictionary<Type, Func<Activity>> ActivityEntityFactories { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public Dictionary<string, SourceType> SourceTypes { get; } = new();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.Name] = timelineType;

        public void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline => TimelineFactories[timelineTypeName] = factory;

        public void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> factory) => TimelineEntityFactories[timelineTypeName] = factory;

        public void RegisterActivityEntityFactory<T>(Func<T> factory) where T : Activity => ActivityEntityFactories[typeof(T)] = factory;

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> factory) => AddTimelineViewModelFactories[sourceTypeName] = factory;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

        public Timeline Create(string timelineTypeName, string description) => TimelineFactories[timelineTypeName]();

        /// <summary>
        /// Groups are plain; activities come from the entity factory of the timeline's type, else
        /// plain.
        /// </summary>
        public T Create<T>(Timeline timeline) where T : class
        {
            if (typeof(T) == typeof(Group))
                return (T)(object)new Group();
            if (TimelineEntityFactories.TryGetValue(timeline.TimelineType.Name, out var factory))
                return (T)(object)factory();
            return Activator.CreateInstance<T>();
        }
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, Finkit.ManicTime.Shared.ManicTimeGrammar.DefaultNodeBehavior defaultNodeBehavior);
    }

    /// <summary>
    /// The host's part: builds the service container, runs the plug-in assembly's configurators,
    /// and creates its [Plugin] classes, which register with the host.
    /// </summary>
    public class PluginHost
    {
        public IServiceProvider Services { get; }

        public PluginRegistry Registry { get; }

        public List<object> Plugins { get; } = new();

        public PluginHost(Assembly pluginAssembly, string contentRoot, Action<IServiceCollection>? configure = null)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            Registry = new PluginRegistry();
            services.AddSingleton(Registry);
            services.AddSingleton<ITimelineTypeRegistry>(Registry);
            services.AddSingleton<ISourceTypeRegistry>(Registry);
            services.AddSingleton<IPluginService>(Registry);
            services.AddSingleton<ITimelineFactory>(Registry);
            services.AddSingleton<ITimelineEntityFactory>(Registry);
            services.AddSingleton<ITranslator, Translator>();
            services.AddSingleton<IPE, PasswordProtector>();
            services.AddSingleton<GlobalAppSettings>();
            services.AddSingleton<TimelinesMessageClient>();
            services.AddSingleton(new PluginContext(pluginAssembly.GetName().Name!, contentRoot));
            configure?.Invoke(services);

            foreach (var type in LoadableTypes(pluginAssembly).Where(t => typeof(global::ManicTime.IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var context = new PluginContext(pluginAssembly.GetName().Name!, System.IO.Path.Combine(contentRoot, type.Namespace!));
                var configurator = type.GetConstructor([typeof(PluginContext)]) != null
                    ? Activator.CreateInstance(type, context)
                    : Activator.CreateInstance(type);
                ((global::ManicTime.IServiceConfigurator)configurator!).ConfigureServices(services);
            }

            // The host's container hands a Func<T> for every registered T.
            foreach (var serviceType in services.Select(s => s.ServiceType).Where(t => !t.IsGenericTypeDefinition).Distinct().ToList())
            {
                var funcType = typeof(Func<>).MakeGenericType(serviceType);
                var create = typeof(PluginHost).GetMethod(nameof(CreateFunc), BindingFlags.NonPublic | BindingFlags.Static)!.MakeGenericMethod(serviceType);
                services.AddSingleton(funcType, sp => create.Invoke(null, [sp])!);
            }

            Services = services.BuildServiceProvider();
            foreach (var type in LoadableTypes(pluginAssembly).Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
                Plugins.Add(ActivatorUtilities.CreateInstance(Services, type));
        }

        /// <summary>
        /// Off Windows the types built on WPF do not load; the plug-ins' other types do.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.OfType<Type>();
            }
        }

        private static Func<T> CreateFunc<T>(IServiceProvider services) where T : notnull => () => services.GetRequiredService<T>();
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>
    /// Saves a timeline to the host's store; here there is no store, and each save stamps the
    /// timeline anew.
    /// </summary>
    public class TimelinesMessageClient
    {
        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Timestamp = DateTime.UtcNow.Ticks;
            return Task.FromResult(timeline);
        }
    }
}
