// Stand-in for the host's SDK: timelines, their types and entities, the registries and factories
// that the calendar parts register with, and how the host loads and shows a timeline's activities.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;

namespace Finkit.ManicTime.Plugins
{
    public class TimelineEntity
    {
        public string SourceId { get; set; }
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : TimelineEntity;
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity : TimelineEntity
    {
        public string DisplayName { get; set; }
        public string DetailsDescription { get; set; }
        public string TooltipDescription { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
        public Group Group { get; set; }
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    /// <summary>An activity of a timeline whose activities each belong to one group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group : TimelineEntity
    {
        public Guid GroupId { get; } = Guid.NewGuid();
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder : TimelineEntity
    {
    }
}

namespace Finkit.ManicTime.Shared.ManicTimeGrammar
{
    public enum DefaultNodeBehavior
    {
        Include,
        Exclude
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> getName;

        public TimelineType(string spec, string typeName, Func<string> getName)
        {
            Spec = spec;
            TypeName = typeName;
            this.getName = getName;
        }

        public string Spec { get; }
        public string TypeName { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allow)
        {
            AllowMultipleInstances = allow;
            return this;
        }

        public string GetDefaultDisplayName() => getName();
    }

    public class SourceType
    {
        private Func<string> getDescription = () => "";

        public SourceType(string typeName, Func<string> getName, string helpTopic)
        {
            TypeName = typeName;
            GetName = getName;
            HelpTopic = helpTopic;
        }

        public string TypeName { get; }
        public Func<string> GetName { get; }
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public string Description => getDescription();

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
            this.getDescription = getDescription;
            return this;
        }
    }

    public class Timeline
    {
        private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
        private readonly Func<Timeline, string> getDefaultDisplayName;
        private string displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        public Dictionary<string, object> Properties { get; } = new();
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Timestamp { get; set; }

        public string DisplayName
        {
            get => displayName ?? getDefaultDisplayName(this);
            set => displayName = value;
        }

        /// <summary>The property as T: as it was set, or converted from the JSON it was loaded from.</summary>
        public T GetPropertyValueOrDefault<T>(string name) => Properties.TryGetValue(name, out var value) switch
        {
            false => default,
            true when value is JsonElement json => json.Deserialize<T>(Json),
            _ => (T)value
        };
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline);

        void RegisterTimeline(TimelineType timelineType);

        void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity);
    }

    public interface ISourceTypeRegistry
    {
        void RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader);

        void RegisterActivityFetcher(string timelineTypeName, Finkit.ManicTime.Client.Plugins.IActivityFetcher fetcher);

        void RegisterSourceType(SourceType sourceType);

        void RegisterAddTimelineViewModelFactory(string timelineTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel);
    }

    /// <summary>
    /// What the parts register, and the factories that run it: a timeline type's factory, its
    /// activities' factory, its day view loader and activity fetcher, and the source types.
    /// </summary>
    public class PluginRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, Finkit.ManicTime.Common.Core.ITimelineFactory, ITimelineEntityFactory
    {
        private readonly Dictionary<string, Func<Timeline>> timelineFactories = new();
        private readonly Dictionary<string, Func<Activity>> activityFactories = new();

        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, Finkit.ManicTime.Client.Plugins.IActivityFetcher> ActivityFetchers { get; } = new();
        public List<SourceType> SourceTypes { get; } = new();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new();

        public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline) => timelineFactories[timelineTypeName] = createTimeline;

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

        public void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity) => activityFactories[timelineTypeName] = createActivity;

        public void RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader) => DayViewLoaders[timelineTypeName] = loader;

        public void RegisterActivityFetcher(string timelineTypeName, Finkit.ManicTime.Client.Plugins.IActivityFetcher fetcher) => ActivityFetchers[timelineTypeName] = fetcher;

        public void RegisterSourceType(SourceType sourceType) => SourceTypes.Add(sourceType);

        public void RegisterAddTimelineViewModelFactory(string timelineTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel) => AddTimelineViewModelFactories[timelineTypeName] = createViewModel;

        public Timeline Create(string sourceTypeName, string timelineTypeName)
        {
            var timeline = timelineFactories[timelineTypeName]();
            timeline.SourceTypeName = sourceTypeName;
            return timeline;
        }

        public T Create<T>(Timeline timeline) where T : TimelineEntity
        {
            if (typeof(T) == typeof(Group))
                return (T)(TimelineEntity)new Group();
            return (T)(TimelineEntity)(activityFactories.TryGetValue(timeline.TypeName, out var create) ? create() : new Activity());
        }
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public interface ITimelineFactory
    {
        Timeline Create(string sourceTypeName, string timelineTypeName);
    }

    public class DelegateCommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute) => this.execute = execute;

        public bool CanExecute { get; set; }

        public void Execute()
        {
            if (CanExecute)
                execute();
        }
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(IEnumerable<Activity> activities, Finkit.ManicTime.Plugins.Folders.Folder[] folders, object timestamp)
        {
            Activities = activities.ToArray();
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Finkit.ManicTime.Plugins.Folders.Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public class TimelineDto
    {
        public long Timestamp { get; set; }
    }

    /// <summary>The host's timeline store: the timelines file, written back on each save.</summary>
    public class TimelinesMessageClient
    {
        private readonly string file;
        private long lastTimestamp;

        public TimelinesMessageClient(string file) => this.file = file;

        public List<Timeline> Timelines { get; } = new();

        public Task<TimelineDto> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            lock (Timelines)
            {
                if (!Timelines.Contains(timeline))
                    Timelines.Add(timeline);
                if (file != null)
                    File.WriteAllText(file, JsonSerializer.Serialize(Timelines.Select(t => new
                    {
                        typeName = t.TypeName,
                        displayName = t.DisplayName,
                        updateInterval = t.UpdateInterval.TotalSeconds,
                        properties = t.Properties
                    }), new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
                return Task.FromResult(new TimelineDto { Timestamp = ++lastTimestamp });
            }
        }
    }
}
