/*
 * Holds the groups GetEvents can assign, with one of them marked as the fallback default. It also
 * converts Outlook category colour codes to plugin colours.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>
/// A list of category groups plus at most one default group, which SetDefaultGroup keeps inside the
/// list.
/// </summary>
public class OutlookGroups : List<Group>
{
    private Group _defaultGroup;

    public Group DefaultGroup => _defaultGroup;

    /// <summary>
    /// The previous default is removed before the new one is added, so switching calendars never
    /// leaves old defaults in the list. On the first call there is no previous default to remove.
    /// </summary>
    public void SetDefaultGroup(Group defaultGroup)
    {
        if (Contains(_defaultGroup))
            Remove(_defaultGroup);

        _defaultGroup = defaultGroup;
        Add(_defaultGroup);
    }

    //https://learn.microsoft.com/en-us/office/client-developer/outlook/pia/outlook-constant-calendarcolor
    public static int MapOutlookColorToColor(int outlookColor)
    {
        // Codes 0 through 25 map to fixed RGB values; any other code throws
        // ArgumentOutOfRangeException.
        return outlookColor switch
        {
            0 => ColorHelper.RgbValuesToColor(192, 192, 192),
            1 => ColorHelper.RgbValuesToColor(128, 0, 128),
            2 => ColorHelper.RgbValuesToColor(128, 0, 0),
            3 => ColorHelper.RgbValuesToColor(255, 0, 0),
            4 => ColorHelper.RgbValuesToColor(255, 192, 128),
            5 => ColorHelper.RgbValuesToColor(255, 255, 0),
            6 => ColorHelper.RgbValuesToColor(0, 128, 0),
            7 => ColorHelper.RgbValuesToColor(128, 128, 0),
            8 => ColorHelper.RgbValuesToColor(0, 128, 128),
            9 => ColorHelper.RgbValuesToColor(255, 128, 0),
            10 => ColorHelper.RgbValuesToColor(0, 0, 255),
            11 => ColorHelper.RgbValuesToColor(0, 255, 0),
            12 => ColorHelper.RgbValuesToColor(0, 255, 255),
            13 => ColorHelper.RgbValuesToColor(192, 192, 255),
            14 => ColorHelper.RgbValuesToColor(192, 192, 192),
            15 => ColorHelper.RgbValuesToColor(255, 255, 255),
            16 => ColorHelper.RgbValuesToColor(0, 26, 128),
            17 => ColorHelper.RgbValuesToColor(255, 128, 255),
            18 => ColorHelper.RgbValuesToColor(255, 128, 128),
            19 => ColorHelper.RgbValuesToColor(255, 128, 0),
            20 => ColorHelper.RgbValuesToColor(255, 0, 43),
            21 => ColorHelper.RgbValuesToColor(50, 56, 0),
            22 => ColorHelper.RgbValuesToColor(132, 79, 0),
            23 => ColorHelper.RgbValuesToColor(000, 128, 192),
            24 => ColorHelper.RgbValuesToColor(64, 174, 239),
            25 => ColorHelper.RgbValuesToColor(96, 96, 96),
            _ => throw new ArgumentOutOfRangeException(nameof(outlookColor))
        };
    }

    [SuppressMessage("ReSharper", "SimplifyLinqExpressionUseMethodGroup")]
    public Group GetGroup(string categories)
    {
        // SetDefaultGroup must have been called before lookups.
        if (DefaultGroup == null)
            throw new Exception("No default group in the OutlookGroups list.");

        if (string.IsNullOrEmpty(categories))
            return DefaultGroup;

        // Only the first comma-separated category is used, trimmed. For example, "Work, Travel"
        // looks up "Work".
        var category = categories.Split(new[] { ',' }, StringSplitOptions.None).First().Trim();
        var group = this.FirstOrDefault(g => g.DisplayName == category);

        // The match is exact and case-sensitive on DisplayName. An unknown category therefore
        // falls back to the default.
        group ??= DefaultGroup;

        return group;
    }
}
