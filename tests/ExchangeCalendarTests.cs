using System;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using Xunit;

namespace Plugins.Tests
{
    /// <summary>Timelines of example/timelines.json, read from stubs/CalendarServers/calendar.json.</summary>
    public class ExchangeCalendarTests
    {
        private static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);

        [Fact]
        public void The_day_view_of_an_Office_365_timeline_shows_that_days_meetings_and_all_day_events()
        {
            Assert.Equal(Lines(
                "2026-12-14 09:00 - 2026-12-14 10:30 | Planning (Room 4) [Team,Plans] | ExchangeCalendar",
                "2026-12-14 00:00 - 2026-12-15 00:00 | Holiday | ExchangeCalendar | inactive",
                "2 activities"), Shared.Host.Execute("dayview Office 365 2026-12-14 2026-12-15"));
        }

        [Fact]
        public void The_activity_list_holds_every_item_of_the_days_ordered_by_end_time()
        {
            Assert.Equal(Lines(
                "2026-12-14 09:00 - 2026-12-14 10:30 | Planning (Room 4) [Team,Plans] | ExchangeCalendar",
                "2026-12-14 00:00 - 2026-12-15 00:00 | Holiday | ExchangeCalendar | inactive",
                "2026-12-15 13:00 - 2026-12-15 14:00 | Review | ExchangeCalendar",
                "2026-12-15 00:00 - 2026-12-16 00:00 | Offsite | ExchangeCalendar | inactive",
                "4 activities"), Shared.Host.Execute("activities Office 365 2026-12-14 2026-12-15"));
        }

        [Fact]
        public void The_day_view_of_a_mailbox_with_a_password_is_read_through_Exchange_Web_Services()
        {
            Assert.Equal(Lines(
                "2026-12-14 09:00 - 2026-12-14 10:30 | Planning (Room 4) [Team,Plans] | ExchangeCalendar",
                "2026-12-14 00:00 - 2026-12-15 00:00 | Holiday | ExchangeCalendar | inactive",
                "2 activities"), Shared.Host.Execute("dayview Exchange 2026-12-14 2026-12-15"));
        }

        [Fact]
        public void An_all_day_item_shows_only_on_its_own_day_and_a_meeting_is_clipped_to_the_view()
        {
            Assert.Equal(Lines("2026-12-15 13:00 - 2026-12-15 14:00 | Review | ExchangeCalendar",
                "2026-12-15 00:00 - 2026-12-16 00:00 | Offsite | ExchangeCalendar | inactive", "2 activities"),
                Shared.Host.Execute("dayview Office 365 2026-12-15 2026-12-16"));
            Assert.Equal(Lines("2026-12-15 13:30 - 2026-12-15 14:00 | Review | ExchangeCalendar", "1 activities"),
                Shared.Host.Execute("dayview Exchange 2026-12-15T13:30 2026-12-15T18:00"));
        }

        [Fact]
        public void An_items_times_are_read_in_its_own_zone_clipped_and_dropped_outside_the_window()
        {
            var item = new CalendarItem
            {
                Start = new DateTimeTimeZone { DateTime = new DateTime(2026, 12, 14, 9, 0, 0), TimeZone = "UTC" },
                End = new DateTimeTimeZone { DateTime = new DateTime(2026, 12, 14, 11, 0, 0) }
            };
            var local = TimeZoneInfo.Local;
            var nine = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(2026, 12, 14, 9, 0, 0), local);

            var clipped = CalendarItemService.GetTimes(item, TimeZoneInfo.Utc, nine.AddHours(1), nine.AddHours(5));
            Assert.Equal(nine.AddHours(1), clipped.StartTime);
            Assert.Equal(nine.AddHours(2), clipped.EndTime);
            Assert.Null(CalendarItemService.GetTimes(item, TimeZoneInfo.Utc, nine.AddHours(2), nine.AddHours(5)));
        }

        [Fact]
        public void A_timeline_without_credentials_or_with_a_wrong_password_reports_an_error()
        {
            Assert.Equal("error: Not enough credentials", Shared.Host.Execute("dayview No credentials 2026-12-14 2026-12-15"));
            Assert.Equal("error: Response status code does not indicate success: 401 (Unauthorized).", Shared.Host.Execute("dayview Exchange wrong password 2026-12-14 2026-12-15"));
        }
    }
}
