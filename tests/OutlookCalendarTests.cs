using System;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using Xunit;

namespace Plugins.Tests
{
    public class OutlookCalendarTests
    {
        [Fact]
        public void Each_calendar_part_registers_its_source_type()
        {
            Assert.Equal(string.Join(Environment.NewLine,
                "ManicTime/ExchangeCalendar | ManicTime.Plugin.ExchangeCalendarV2.Name | ManicTime.Plugin.ExchangeCalendar.Description",
                "ManicTime/GoogleCalendar | ManicTime.Plugin.GoogleCalendar.Name | ManicTime.Plugin.GoogleCalendar.Description",
                "ManicTime/OutlookCalendar | ManicTime.Plugin.OutlookCalendar.Name | ManicTime.Plugin.OutlookCalendar.Description"),
                Shared.Host.Execute("types"));
        }

        [Fact]
        public void Without_COM_the_day_view_and_the_activity_list_report_the_error()
        {
            Assert.Equal("error: Value cannot be null. (Parameter 'type')", Shared.Host.Execute("dayview Outlook 2026-12-14 2026-12-15"));
            Assert.Equal("error: Value cannot be null. (Parameter 'type')", Shared.Host.Execute("activities Outlook 2026-12-14 2026-12-15"));
        }

        [Fact]
        public void The_first_category_picks_the_group_and_an_unknown_one_falls_to_the_default()
        {
            var groups = new OutlookGroups();
            Assert.Throws<Exception>(() => groups.GetGroup("Work"));

            var work = new Group { DisplayName = "Work" };
            var travel = new Group { DisplayName = "Travel" };
            var calendar = new Group { DisplayName = "Calendar" };
            groups.Add(work);
            groups.Add(travel);
            groups.SetDefaultGroup(calendar);

            Assert.Same(travel, groups.GetGroup("Travel, Work"));
            Assert.Same(calendar, groups.GetGroup("Holiday, Work"));
            Assert.Same(calendar, groups.GetGroup(""));
        }

        [Fact]
        public void Outlook_colours_map_from_0_to_25_only()
        {
            Assert.Equal(ColorHelper.RgbValuesToColor(192, 192, 192), OutlookGroups.MapOutlookColorToColor(0));
            Assert.Equal(ColorHelper.RgbValuesToColor(96, 96, 96), OutlookGroups.MapOutlookColorToColor(25));
            Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
            Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(-1));
        }
    }
}
