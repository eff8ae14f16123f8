// Stand-in for the UIAComWrapper library (UI automation over COM), which no registry serves: the
// members that the parts call, over a desktop of windows read from a JSON file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UIAComWrapper
{
    public sealed class ControlType
    {
        private readonly string name;

        private ControlType(string name) => this.name = name;

        public static readonly ControlType Pane = new("Pane");
        public static readonly ControlType Group = new("Group");
        public static readonly ControlType Edit = new("Edit");
        public static readonly ControlType ToolBar = new("ToolBar");
        public static readonly ControlType Button = new("Button");

        internal static ControlType FromName(string name) =>
            new[] { Pane, Group, Edit, ToolBar, Button }.FirstOrDefault(t => t.name == name) ?? new ControlType(name);
    }

    public sealed class AutomationPattern
    {
    }

    public sealed class AutomationElement
    {
        private readonly object[] patterns;

        private AutomationElement(Information current, IReadOnlyList<AutomationElement> children, params object[] patterns)
        {
            Current = current;
            Children = children;
            this.patterns = patterns;
        }

        public Information Current { get; }

        public IReadOnlyList<AutomationElement> Children { get; }

        /// <summary>The root element of the window with that handle, or null for no such window.</summary>
        public static AutomationElement FromHandle(IntPtr handle) =>
            StandInDesktop.Windows.TryGetValue(handle, out var window) ? window.Root : null;

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = patterns.FirstOrDefault(p => pattern == ValuePattern.Pattern ? p is ValuePattern : pattern == LegacyIAccessiblePattern.Pattern && p is LegacyIAccessiblePattern);
            return patternObject != null;
        }

        internal static AutomationElement Read(JsonElement json)
        {
            string Text(string name) => json.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
            var children = json.TryGetProperty("children", out var list) ? list.EnumerateArray().Select(Read).ToArray() : Array.Empty<AutomationElement>();
            var current = new Information(ControlType.FromName(Text("controlType")), Text("name") ?? "", !json.TryGetProperty("isEnabled", out var enabled) || enabled.GetBoolean());
            var legacy = new LegacyIAccessiblePattern(Text("description") ?? "", Text("defaultAction") ?? "");
            return Text("value") is string value ? new AutomationElement(current, children, legacy, new ValuePattern(value)) : new AutomationElement(current, children, legacy);
        }

        public sealed record Information(ControlType ControlType, string Name, bool IsEnabled);
    }

    public sealed class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new();

        internal ValuePattern(string value) => Current = new Information(value);

        public Information Current { get; }

        public sealed record Information(string Value);
    }

    public sealed class LegacyIAccessiblePattern
    {
        public static readonly AutomationPattern Pattern = new();

        internal LegacyIAccessiblePattern(string description, string defaultAction) => Current = new Information(description, defaultAction);

        public Information Current { get; }

        public sealed record Information(string Description, string DefaultAction);
    }

    /// <summary>
    /// The windows of the stand-in desktop: a JSON array of { "handle", "text", "root": element },
    /// an element being { "controlType", "name", "value", "isEnabled", "description",
    /// "defaultAction", "children": [ … ] }. The host loads it; UI automation reads it.
    /// </summary>
    public static class StandInDesktop
    {
        public static Dictionary<IntPtr, (string Text, AutomationElement Root)> Windows { get; } = new();

        public static void Load(string json)
        {
            foreach (var window in JsonDocument.Parse(json).RootElement.EnumerateArray())
                Windows[new IntPtr(window.GetProperty("handle").GetInt64())] = (window.GetProperty("text").GetString(), AutomationElement.Read(window.GetProperty("root")));
        }
    }
}
