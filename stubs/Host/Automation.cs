// Stand-in for the host's SDK: its window functions and the UI-automation helpers of Plugins.Common,
// over the stand-in desktop of ../UIAComWrapper.
using System;
using System.Linq;
using System.Text;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Finkit.ManicTime.Common.Win32
{
    public static class WindowsFunctions
    {
        public static int GetWindowTextLength(IntPtr windowHandle) =>
            StandInDesktop.Windows.TryGetValue(windowHandle, out var window) ? window.Text?.Length ?? 0 : 0;

        /// <summary>Copies at most maxCount - 1 characters of the window's text; returns how many.</summary>
        public static int GetWindowText(IntPtr windowHandle, StringBuilder text, int maxCount)
        {
            if (!StandInDesktop.Windows.TryGetValue(windowHandle, out var window) || string.IsNullOrEmpty(window.Text))
                return 0;
            var copied = window.Text.Substring(0, Math.Min(window.Text.Length, maxCount - 1));
            text.Clear().Append(copied);
            return copied.Length;
        }
    }
}

namespace Plugins.Common
{
    public interface IAutomationDocumentRetreiver
    {
        bool TestRules(IntPtr windowHandle);

        DocumentInfo GetDocumentFromProcess(IntPtr windowHandle);
    }

    /// <summary>One step of an automation path: a control type, and optionally a test of the element.</summary>
    public class AutomationNodeRule
    {
        public AutomationNodeRule(ControlType controlType, Func<AutomationElement, bool> test = null)
        {
            ControlType = controlType;
            Test = test;
        }

        public ControlType ControlType { get; }
        public Func<AutomationElement, bool> Test { get; }

        public bool Matches(AutomationElement element) => element.Current.ControlType == ControlType && (Test == null || Test(element));
    }

    public static class AutomationHelpers
    {
        public static T TryExtractPattern<T>(AutomationElement element, AutomationPattern pattern) where T : class =>
            element.TryGetCurrentPattern(pattern, out var found) ? found as T : null;
    }

    /// <summary>
    /// Rule 0 matches the window's own element; each next rule matches a child of the element that
    /// the previous rule matched. With searchAllChildren the first child that lets the rest of the
    /// path match is taken, else only the first child that fits its own rule is tried.
    /// </summary>
    public class AutomationPath
    {
        private readonly AutomationNodeRule[] rules;
        private readonly ILogger logger;
        private readonly bool searchAllChildren;

        public AutomationPath(AutomationNodeRule[] rules, ILogger logger, bool searchAllChildren)
        {
            this.rules = rules;
            this.logger = logger;
            this.searchAllChildren = searchAllChildren;
        }

        public bool TestPath(IntPtr windowHandle) => FindLast(windowHandle) != null;

        public string GetTextValue(IntPtr windowHandle) =>
            FindLast(windowHandle) is AutomationElement last ? AutomationHelpers.TryExtractPattern<ValuePattern>(last, ValuePattern.Pattern)?.Current.Value : null;

        public string GetNameValue(IntPtr windowHandle) => FindLast(windowHandle)?.Current.Name;

        private AutomationElement FindLast(IntPtr windowHandle)
        {
            var window = AutomationElement.FromHandle(windowHandle);
            var last = window != null && rules[0].Matches(window) ? Find(window, 1) : null;
            if (last == null)
                logger.LogDebug("The automation path does not match window {WindowHandle}", windowHandle);
            return last;
        }

        private AutomationElement Find(AutomationElement element, int rule)
        {
            if (rule == rules.Length)
                return element;
            var candidates = element.Children.Where(rules[rule].Matches);
            if (!searchAllChildren)
                candidates = candidates.Take(1);
            return candidates.Select(child => Find(child, rule + 1)).FirstOrDefault(found => found != null);
        }
    }
}
