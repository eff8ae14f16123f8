using System;
using ManicTime.Client.Plugins.Brave;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging.Abstractions;
using Plugins.Brave;
using Xunit;

namespace Plugins.Tests
{
    /// <summary>Windows of example/desktop.json: 11 to 14 hold the 116, 88, 92 and 89 layouts.</summary>
    public class BraveTests
    {
        private static readonly NullLoggerFactory Logs = NullLoggerFactory.Instance;

        public BraveTests() => _ = Shared.Host;

        [Fact]
        public void The_address_of_the_page_in_front_is_the_document()
        {
            Assert.Equal("search.example | https://search.example/q?x=116 | annotations/web-site | Search", Shared.Host.Execute("document brave 100 120 11 Search"));
            Assert.Equal("none", Shared.Host.Execute("document brave 100 120 15 No layout"));
            Assert.Equal("none", Shared.Host.Execute("document chrome 100 120 11 Search"));
        }

        [Fact]
        public void The_status_of_a_window_comes_from_its_title_and_profile_button()
        {
            Assert.Equal("Maximized", Shared.Host.Execute("status brave 100 120 21"));
            Assert.Equal("Normal", Shared.Host.Execute("status brave 100 40 22"));
        }

        [Fact]
        public void Each_layout_fits_its_own_path_and_no_other()
        {
            var automations = new Func<IntPtr, bool>[]
            {
                new Brave116Automation(Logs).TestRules, new Brave88Automation(Logs).TestRules,
                new Brave92Automation(Logs).TestRules, new Brave89Automation(Logs).TestRules,
            };
            for (var layout = 0; layout < automations.Length; layout++)
                for (var automation = 0; automation < automations.Length; automation++)
                    Assert.Equal(layout == automation, automations[automation](new IntPtr(11 + layout)));
        }

        [Fact]
        public void Each_retriever_and_status_provider_answers_only_within_its_versions()
        {
            DocumentInfo Get(IDocumentRetreiver retriever, int major, int handle) =>
                retriever.GetDocument(new ApplicationInfo { ProcessName = "Brave", ProductMajorPart = major, WindowHandle = new IntPtr(handle) });

            Assert.NotNull(Get(new Brave88UrlRetreiver(Logs), 88, 12));
            Assert.Null(Get(new Brave88UrlRetreiver(Logs), 89, 12));
            Assert.Null(Get(new Brave89UrlRetreiver(Logs), 88, 14));
            Assert.NotNull(Get(new Brave89UrlRetreiver(Logs), 89, 14));
            Assert.Null(Get(new Brave92UrlRetreiver(Logs), 91, 13));
            Assert.NotNull(Get(new Brave92UrlRetreiver(Logs), 92, 13));
            Assert.Null(Get(new Brave116UrlRetreiver(Logs), 88, 11));

            ApplicationStatus? Status(IApplicationStatusProvider provider, int major) =>
                provider.GetApplicationStatus(new ActiveProcess { ProcessName = "brave", ProductMajorPart = major }, new IntPtr(21));

            Assert.Equal(ApplicationStatus.Maximized, Status(new BraveApplicationStatusProvider(Logs), 47));
            Assert.Null(Status(new BraveApplicationStatusProvider(Logs), 48));
            Assert.Null(Status(new Brave70ApplicationStatusProvider(Logs), 69));
            Assert.Equal(ApplicationStatus.Maximized, Status(new Brave70ApplicationStatusProvider(Logs), 70));
        }

        [Fact]
        public void An_address_without_a_scheme_is_read_as_http()
        {
            Assert.Equal("example.org | http://example.org/path | annotations/web-site | Path", Shared.Host.Execute("document brave 100 95 13 Path"));
        }

        [Fact]
        public void A_window_is_normal_only_while_the_profile_named_in_its_title_has_its_button()
        {
            Assert.Equal("Normal", Shared.Host.Execute("status brave 100 120 22"));
            Assert.Equal("Maximized", Shared.Host.Execute("status brave 100 120 23"));
        }
    }
}
