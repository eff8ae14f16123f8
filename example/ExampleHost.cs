using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
        public static readonly string[] PartNames = { "Plugins.Socket", "Plugins.Brave", "Plugins.Acrobat", "Plugins.FileExplorer", "Plugins.CustomTitle" };

        private readonly ServiceProvider provider;
        private readonly List<object> plugins = new();

        public ExampleHost(TextWriter report, string settingsFile = null, string desktopFile = null)
        {
            var settings = new GlobalAppSettings(settingsFile == null ? null : File.ReadAllText(settingsFile));
            if (desktopFile != null)
                StandInDesktop.Load(File.ReadAllText(desktopFile));
            IServiceCollection services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton(settings);
            var dataDir = settings.DataDir();
            var loaded = new List<(Assembly, PluginContext)>();
            foreach (var name in PartNames)
            {
                try
                {
                    var assembly = Assembly.Load(name);
                    var context = new PluginContext(Path.GetDirectoryName(assembly.Location), Directory.CreateDirectory(Path.Combine(dataDir, "Plugins", name)).FullName);
                    var partServices = new ServiceCollection();
                    foreach (var type in assembly.GetTypes().Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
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
                    foreach (var type in assembly.GetTypes().Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
                    {
                        var funcs = type.GetConstructors().Single().GetParameters()
                            .Where(p => p.ParameterType.IsGenericType && p.ParameterType.GetGenericTypeDefinition() == typeof(Func<>))
                            .Select(p => MakeFactory(p.ParameterType.GetGenericArguments()[0]));
                        plugins.Add(ActivatorUtilities.CreateInstance(provider, type, funcs.Prepend(context).ToArray()));
                    }
                }
                catch (Exception ex)
                {
                    report.WriteLine($"part {assembly.GetName().Name} failed to load: {ex.GetBaseException().Message}");
                }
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
                default:
                    return $"unknown command: {words[0]}";
            }
        }

        private static int? Number(string word) => word == "-" ? null : int.Parse(word);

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
