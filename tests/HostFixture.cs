using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using CalendarServers;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugins.Tests
{
    /// <summary>One example host for every test, loaded as the example loads the parts.</summary>
    public static class Shared
    {
        public static readonly string DataDir = Path.Combine(AppContext.BaseDirectory, "data");

        private static readonly Lazy<(ExampleHost Host, string Report)> loaded = new(() =>
        {
            // The stand-in calendar servers on a free port, and the settings that point the parts at them.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var serverUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _ = new CalendarServer(serverUrl, Path.Combine(AppContext.BaseDirectory, "calendar.json"));
            Environment.SetEnvironmentVariable("OFFICE365_GRAPH_URL", serverUrl + "graph/v1.0/");
            Environment.SetEnvironmentVariable("EXCHANGE_EWS_URL", serverUrl + "ews/Exchange.asmx");
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_URL", serverUrl + "google/calendar/v3/");

            // The data folder holds the Google timeline's stored token.
            var settings = Path.GetTempFileName();
            File.WriteAllText(settings, JsonSerializer.Serialize(new { DataDir = DataDir }));

            var timelines = Path.GetTempFileName();
            File.Copy(Path.Combine(AppContext.BaseDirectory, "timelines.json"), timelines, true);
            var report = new StringWriter();
            var host = new ExampleHost(report, settings, timelines, Path.Combine(AppContext.BaseDirectory, "desktop.json"));
            return (host, report.ToString());
        });

        public static ExampleHost Host => loaded.Value.Host;

        public static string LoadReport => loaded.Value.Report;
    }
}
