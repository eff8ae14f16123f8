using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Xunit;

namespace Plugins.Tests
{
    /// <summary>Google timelines of example/timelines.json, read from stubs/CalendarServers/calendar.json.</summary>
    public class GoogleCalendarTests
    {
        private static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);

        [Fact]
        public void The_day_view_shows_each_calendars_events_in_its_group()
        {
            Assert.Equal(Lines(
                "2026-12-14 09:00 - 2026-12-14 09:15 | Standup (Room 2) | Work",
                "2026-12-14 00:00 - 2026-12-15 00:00 | Birthday | Home | inactive",
                "2 activities"), Shared.Host.Execute("dayview Google 2026-12-14 2026-12-15"));
        }

        [Fact]
        public void The_activity_list_gives_the_newest_day_first_and_each_day_newest_ending_first()
        {
            Assert.Equal(Lines(
                "2026-12-15 16:00 - 2026-12-15 17:00 | Retro | Work",
                "2026-12-14 00:00 - 2026-12-15 00:00 | Birthday | Home | inactive",
                "2026-12-14 09:00 - 2026-12-14 09:15 | Standup (Room 2) | Work",
                "3 activities"), Shared.Host.Execute("activities Google 2026-12-14 2026-12-15"));
        }

        [Fact]
        public void A_meeting_that_overlaps_the_view_is_clipped_to_it_and_an_all_day_event_fills_it()
        {
            Assert.Equal(Lines(
                "2026-12-14 09:10 - 2026-12-14 09:15 | Standup (Room 2) | Work",
                "2026-12-14 09:10 - 2026-12-14 12:00 | Birthday | Home | inactive",
                "2 activities"), Shared.Host.Execute("dayview Google 2026-12-14T09:10 2026-12-14T12:00"));
        }

        [Fact]
        public void A_group_takes_its_calendars_palette_colour_and_summary_and_names_its_events_by_it()
        {
            _ = Shared.Host;
            var importer = new GoogleCalendarImporter(new GoogleCalendarService(Path.Combine(Shared.DataDir, "Plugins", "ClientPlugins.Timelines.GoogleCalendar")));

            var activity = importer.GetEvents("google-timeline-1", () => new Group(), () => new Activity(), new[] { "work@example.org" },
                new DateTime(2026, 12, 14), new DateTime(2026, 12, 15)).Single();

            Assert.Equal("Work", activity.Group.DisplayName);
            Assert.Equal(ColorHelper.ToArgb("#a4bdfc"), activity.Group.Color);
            Assert.Equal($"{activity.Group.GroupId}/g1", activity.SourceId);
            Assert.Equal("Daily", activity.DetailsDescription);
        }

        [Fact]
        public void A_calendar_that_the_server_does_not_know_reports_an_error()
        {
            Assert.StartsWith("error: ", Shared.Host.Execute("dayview Google unknown calendar 2026-12-14 2026-12-15"));
            Assert.Contains("NotFound", Shared.Host.Execute("activities Google unknown calendar 2026-12-14 2026-12-15"));
        }

        /// <summary>Runs what is posted to it at once and keeps what an async void method throws.</summary>
        private sealed class CatchingContext : SynchronizationContext
        {
            public Exception Thrown;
            public readonly ManualResetEventSlim Completed = new();

            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); } catch (Exception ex) { Thrown = ex; }
            }

            public override void OperationCompleted() => Completed.Set();
        }

        [Fact]
        public void Editing_a_timeline_while_the_server_cannot_be_reached_shows_the_error()
        {
            _ = Shared.Host;
            var timeline = new GoogleCalendarTimeline(null, GoogleCalendarPlugin.TimelineTypeName, "Google", null) { DisplayName = "Google", TimelineKey = "google-timeline-1" };
            var model = new AddGoogleCalendarTimelineViewModel(null, new GoogleCalendarService(Path.Combine(Shared.DataDir, "Plugins", "ClientPlugins.Timelines.GoogleCalendar")))
                { State = new TimelineEditorWizardState { EditedTimeline = timeline } };
            var serverUrl = Environment.GetEnvironmentVariable(CalendarService.BaseAddressSetting);
            var context = new CatchingContext();
            try
            {
                Environment.SetEnvironmentVariable(CalendarService.BaseAddressSetting, "http://127.0.0.1:1/");
                SynchronizationContext.SetSynchronizationContext(context);
                model.OnViewLoaded(false);
                Assert.True(context.Completed.Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
                Environment.SetEnvironmentVariable(CalendarService.BaseAddressSetting, serverUrl);
            }

            Assert.Null(context.Thrown);
            Assert.IsType<HttpRequestException>(model.Error);
        }
    }
}
