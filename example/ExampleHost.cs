using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using UIAComWrapper;

namespace Example
{
    /// <summary>
    /// Does the host's part: loads the parts, lets them register their services and plug-in
    /// classes, then answers one command a line.
    /// </summary>
    public sealed class ExampleHost : IDisposable
    {
        public static readonly string[] PartNames = { "Plugins.Socket", "Plugins.Brave", "Plugins.Acrobat", "Plugins.FileExplorer", "Plugins.CustomTitle",
            "ClientPlugins.Timelines.ExchangeCalendar", "ClientPlugins.Timelines.GoogleCalendar",
            "ClientPlugins.Timelines.OutlookCalendar" };

        private readonly ServiceProvider provider;
        private readonly List<object> plugins = new();
        private readonly PluginRegistry registry = new();
        private readonly TimelinesMessageClient timelineStore;

        public ExampleHost(TextWriter report, string settingsFile = null, string timelinesFile = null, string desktopFile = null)
        {
            timelineStore = new TimelinesMessageClient(timelinesFile);
            var settings = new GlobalAppSettings(settingsFile == null ? null : File.ReadAllText(settingsFile));
            if (desktopFile != null)
                StandInDesktop.Load(File.ReadAllText(desktopFile));
            IServiceCollection services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton(settings);
            services.AddSingleton<ITimelineTypeRegistry>(registry);
            services.AddSingleton<ISourceTypeRegistry>(registry);
            services.AddSingleton<ITimelineFactory>(registry);
            services.AddSingleton<ITimelineEntityFactory>(registry);
            services.AddSingleton(timelineStore);
            services.AddSingleton<ITranslator>(Translation.Current);
            services.AddSingleton<IPE, PlainPasswordStore>();
            var dataDir = settings.DataDir();
            var loaded = new List<(Assembly, PluginContext)>();
            foreach (var name in PartNames)
            {
                try
                {
                    var assembly = Assembly.Load(name);
                    var context = new PluginContext(name, Path.GetDirectoryName(assembly.Location), Directory.CreateDirectory(Path.Combine(dataDir, "Plugins", name)).FullName);
                    var partServices = new ServiceCollection();
                    foreach (var type in LoadableTypes(assembly).Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        var constructor = type.GetConstructors().Single();
                        var configurator = (IServiceConfigurator)constructor.Invoke(constructor.GetParameters().Length == 0 ? null : new object[] { context });
                        configurator.ConfigureServices(partServices);
                    }
                    foreach (var service in partServices)
                        services.Add(service);
                    loaded.Add((assembly, context));
                }
                catch (Exception ex)
                {
                    report.WriteLine($"part {name} failed to load: {ex.GetBaseException().Message}");
                }
            }

            provider = services.BuildServiceProvider();
            foreach (var (assembly, context) in loaded)
            {
                try
                {
                    foreach (var type in LoadableTypes(assembly).Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
                    {
                        var arguments = type.GetConstructors().Single().GetParameters()
                            .Where(p => p.ParameterType == typeof(PluginContext) || p.ParameterType.IsGenericType && p.ParameterType.GetGenericTypeDefinition() == typeof(Func<>))
                            .Select(p => p.ParameterType == typeof(PluginContext) ? context : MakeFactory(p.ParameterType.GetGenericArguments()[0]));
                        plugins.Add(ActivatorUtilities.CreateInstance(provider, type, arguments.ToArray()));
                    }
                }
                catch (Exception ex)
                {
                    report.WriteLine($"part {assembly.GetName().Name} failed to load: {ex.GetBaseException().Message}");
                }
            }

            if (timelinesFile != null)
                LoadTimelines(File.ReadAllText(timelinesFile));
        }

        /// <summary>The types of a part that load here: a view's WPF base does not.</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>Creates each saved timeline through the factory that its type registered.</summary>
        private void LoadTimelines(string json)
        {
            foreach (var saved in JsonDocument.Parse(json).RootElement.EnumerateArray())
            {
                var typeName = saved.GetProperty("typeName").GetString();
                var timeline = registry.Create(typeName, typeName);
                timeline.DisplayName = saved.GetProperty("displayName").GetString();
                timeline.UpdateInterval = TimeSpan.FromSeconds(saved.GetProperty("updateInterval").GetDouble());
                foreach (var property in saved.GetProperty("properties").EnumerateObject())
                    timeline.Properties[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.Clone();
                timelineStore.Timelines.Add(timeline);
            }
        }

        private object MakeFactory(Type type)
        {
            var method = typeof(ExampleHost).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(type);
            return method.Invoke(this, null);
        }

        private Func<T> Factory<T>() => () => provider.GetRequiredService<T>();

        /// <summary>Runs one command line and returns its answer.</summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "document":
                    return Document(words[1], Number(words[2]), Number(words[3]), new IntPtr(long.Parse(words[4])), string.Join(' ', words.Skip(5)));
                case "status":
                    return Status(words[1], Number(words[2]), Number(words[3]), new IntPtr(long.Parse(words[4])));
                case "types":
                    return string.Join(Environment.NewLine, registry.SourceTypes.Select(t => $"{t.TypeName} | {t.GetName()} | {t.Description}"));
                case "dayview":
                    return DayView(string.Join(' ', words[1..^2]), Date(words[^2]), Date(words[^1]));
                case "activities":
                    return Activities(string.Join(' ', words[1..^2]), Date(words[^2]), Date(words[^1]));
                default:
                    return $"unknown command: {words[0]}";
            }
        }

        private static int? Number(string word) => word == "-" ? null : int.Parse(word);

        private static DateTime Date(string word) => DateTime.ParseExact(word, new[] { "yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None);

        private Timeline Timeline(string displayName) => timelineStore.Timelines.First(t => t.DisplayName == displayName);

        private string DayView(string displayName, DateTime from, DateTime to)
        {
            var timeline = Timeline(displayName);
            var done = new TaskCompletionSource<(DayViewLoadResult, Exception)>();
            registry.DayViewLoaders[timeline.TypeName].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, from, to,
                (results, error) => done.TrySetResult((results?.GetValueOrDefault(timeline), error)));
            if (!done.Task.Wait(TimeSpan.FromSeconds(60)))
                return "error: the day view did not load in time";
            var (result, loadError) = done.Task.Result;
            return loadError != null ? $"error: {loadError.GetBaseException().Message}" : Lines(result.Activities);
        }

        private string Activities(string displayName, DateTime from, DateTime to)
        {
            var timeline = Timeline(displayName);
            try
            {
                return Lines(registry.ActivityFetchers[timeline.TypeName].Enumerate(timeline, DayNumber(from), DayNumber(to), null, default).ToArray());
            }
            catch (Exception ex)
            {
                return $"error: {ex.GetBaseException().Message}";
            }
        }

        /// <summary>A day number counts whole days, as the host's day numbers do.</summary>
        private static int DayNumber(DateTime date) => (int)(date.Date - DateTime.MinValue).TotalDays;

        private static string Lines(Activity[] activities) => string.Join(Environment.NewLine, activities
            .Select(a => $"{a.StartTime:yyyy-MM-dd HH:mm} - {a.EndTime:yyyy-MM-dd HH:mm} | {a.DisplayName} | {a.Group?.DisplayName}{(a.IsActive ? "" : " | inactive")}")
            .Append($"{activities.Length} activities"));

        private string Document(string process, int? processId, int? major, IntPtr handle, string title)
        {
            var application = new ApplicationInfo { ProcessName = process, ProcessId = processId, ProductMajorPart = major, WindowHandle = handle, WindowTitle = title };
            var info = provider.GetServices<IDocumentRetreiver>()
                .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 1)
                .Select(r => r.GetDocument(application))
                .FirstOrDefault(d => !string.IsNullOrEmpty(d?.DocumentGroupName));
            return info == null ? "none" : $"{info.DocumentGroupName} | {info.DocumentName} | {info.DocumentType} | {info.Title ?? title}";
        }

        private string Status(string process, int? processId, int? major, IntPtr handle)
        {
            var activeProcess = new ActiveProcess { ProcessName = process, ProcessId = processId, ProductMajorPart = major };
            var status = provider.GetServices<IApplicationStatusProvider>()
                .OrderByDescending(p => p.GetType().GetCustomAttribute<ApplicationStatusProviderAttribute>()?.ApplicationStatusPriority == ApplicationStatusPriority.High)
                .Select(p => p.GetApplicationStatus(activeProcess, handle))
                .FirstOrDefault(s => s != null);
            return status?.ToString() ?? "none";
        }

        public void Dispose()
        {
            foreach (var plugin in plugins.OfType<IDisposable>())
                plugin.Dispose();
            provider.Dispose();
        }
    }
}
