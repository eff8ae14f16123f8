using System;
using System.IO;
using System.Threading;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugins.Tests
{
    /// <summary>One example host for every test, loaded as the example loads the parts.</summary>
    public static class Shared
    {
        private static readonly Lazy<(ExampleHost Host, string Report)> loaded = new(() =>
        {
            var report = new StringWriter();
            var host = new ExampleHost(report, desktopFile: Path.Combine(AppContext.BaseDirectory, "desktop.json"));
            return (host, report.ToString());
        });

        public static ExampleHost Host => loaded.Value.Host;

        public static string LoadReport => loaded.Value.Report;

        /// <summary>Asks until the answer is no longer "none", for at most five seconds.</summary>
        public static string Await(string command)
        {
            var answer = Host.Execute(command);
            for (var i = 0; i < 50 && answer == "none"; i++)
            {
                Thread.Sleep(100);
                answer = Host.Execute(command);
            }
            return answer;
        }
    }
}
