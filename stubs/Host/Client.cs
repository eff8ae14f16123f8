// Stand-in for the host's SDK: the wizard and view bases, translations, help topics, clock, day
// start shifting, colours, descriptions and the password store that the calendar parts call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace Finkit.ManicTime.Client.Views
{
    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    /// <summary>A page of a wizard, over the state that its pages share.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public TState State { get; set; }
        public virtual bool IsLastPage => false;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public bool IsRefreshing { get; set; }
        public bool ShowCancelButton { get; set; }
        /// <summary>The window that shows the page.</summary>
        public object WindowHost { get; set; }

        /// <summary>Raised when the page asks its window to close with the given button.</summary>
        public event Action<Finkit.ManicTime.Client.MessageButtons> CloseRequested;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(Finkit.ManicTime.Client.MessageButtons button) => CloseRequested?.Invoke(button);

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();
    }

    public static class HelpTopics
    {
        public const string DisplayTabs = "DisplayTabs";
    }
}

namespace Finkit.ManicTime.Client
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public static class ViewHelper
    {
        /// <summary>The stand-in shows no window: the error goes to the log.</summary>
        public static void ShowError(object windowHost, Exception error)
        {
            if (error != null)
                Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteError(error);
        }
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "HelpAddExchangeTimeline";
        public const string HelpAddGoogleTimeline = "HelpAddGoogleTimeline";
        public const string HelpAddOutlookTimeline = "HelpAddOutlookTimeline";
    }

    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }

    public static class WindowsDayStartShiftHelper
    {
        /// <summary>The start of a day number: that date (whole days counted from the first) plus the shift.</summary>
        public static DateTime AsStartDateTime(int day, TimeSpan dayStartShift) => DateTime.MinValue.AddDays(day) + dayStartShift;
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        /// <summary>There is no running object table here, so no running object is ever found.</summary>
        public static object GetActiveObject(string progId) =>
            throw new System.Runtime.InteropServices.COMException($"No running object for {progId}: there is no COM here.");
    }
}

namespace Finkit.ManicTime.Client.Helpers
{
    public static class TimelineDefaults
    {
        public const int UpdateIntervalSeconds = 600;
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    /// <summary>The stand-in's translations: a key is its own text.</summary>
    public class Translation : Finkit.ManicTime.Common.ITranslator
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;

        public string GetTranslation(string key) => key;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>The password store; the stand-in keeps a password as base64 text.</summary>
    public interface IPE
    {
        string Decrypt(string encrypted);
    }

    public class PlainPasswordStore : IPE
    {
        public string Decrypt(string encrypted) => Encoding.UTF8.GetString(Convert.FromBase64String(encrypted));
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>How far after midnight a day starts.</summary>
    public readonly struct DayStartShift
    {
        private readonly TimeSpan shift;

        public DayStartShift(TimeSpan shift) => this.shift = shift;

        public static implicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift.shift;
    }

    public static class DateTimeHelper
    {
        /// <summary>The day that an unshifted time (a calendar's own date and time) falls on.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) => time.Date;
    }

    public static class DayStartShiftAppSettingsExtensions
    {
        /// <summary>The date of the shifted day that holds the time.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date;

        /// <summary>The time less the shift.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public static class DayStartShiftSettings
    {
        /// <summary>The "DayStartShift" setting, as hh:mm; none is midnight.</summary>
        public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) =>
            new(snapshot.Get<string>("DayStartShift") is string shift ? TimeSpan.Parse(shift, CultureInfo.InvariantCulture) : TimeSpan.Zero);
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public static class ColorHelper
    {
        public static int RgbValuesToColor(int r, int g, int b) => unchecked((int)0xFF000000) | r << 16 | g << 8 | b;

        /// <summary>The opaque colour of a "#rrggbb" text.</summary>
        public static int ToArgb(string color) => unchecked((int)0xFF000000) | int.Parse(color.TrimStart('#'), NumberStyles.HexNumber);
    }

    public static class RandomColorGenerator
    {
        /// <summary>An opaque colour picked by the text, the same for the same text.</summary>
        public static int GetRandomColor(string text)
        {
            var hash = 2166136261;
            foreach (var c in text)
                hash = (hash ^ c) * 16777619;
            return unchecked((int)(0xFF000000 | hash & 0xFFFFFF));
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        /// <summary>The details shown for an activity: its details text, or its name when there is none.</summary>
        public static string GetPluginDetailsDescription(this string displayName, string details) =>
            string.IsNullOrEmpty(details) ? displayName : details;

        /// <summary>The tooltip of an activity: its name, and its details text on the next line.</summary>
        public static string GetPluginTooltipDescription(this string displayName, string details) =>
            string.IsNullOrEmpty(details) ? displayName : displayName + Environment.NewLine + details;
    }
}
