/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into plugin
 * activities, and lists the folders a user can choose from. GetEvents attaches to Outlook and
 * builds one group per Outlook category plus a default group per requested calendar. It then
 * restricts each calendar's items to the requested window and clips or stretches every kept item
 * into an Activity. GetAllCalendarFolders walks the folder tree through the recursive
 * GetOutlookFolders, collecting backslash-joined names with entry ids. COM objects are released
 * with Marshal.ReleaseComObject as the code finishes with them, and the application object is
 * released in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.OutlookCalendar;

//https://learn.microsoft.com/en-us/previous-versions/office/developer/office-2007/bb385462(v=office.12)?redirectedfrom=MSDN
//https://learn.microsoft.com/en-us/office/vba/api/outlook.appointmentitem

public static class OutlookCalendarImporter
{
    /// <summary>
    /// Returns activities for all items in the given calendars that fall in the from–to window.
    /// With useCategories an item is grouped by its first Outlook category, falling back to its
    /// calendar's group. Otherwise it is grouped by subject, per calendar.
    /// </summary>
    public static Activity[] GetEvents(
        List<OutlookCalendar> outlookCalendars, 
        bool useCategories, 
        Func<Group> getNewGroup, 
        Func<Activity> getNewActivity, 
        DateTime from, 
        DateTime to,
        TimeSpan dayStartShift)
    {
        object olkApp = null;
        try
        {
            try
            {
                try
                {
                    // Attaching to the running instance is tried first; the outer catch falls back
                    // to starting a new instance.
                    olkApp = MarshalEx.GetActiveObject("Outlook.Application");
                }
                catch (FileNotFoundException ex)
                {
                    // Only a FileNotFoundException whose message mentions ".local" is logged and
                    // retried once; any other one propagates to the caller.
                    if (!ex.Message.Contains(".local"))
                        throw;

                    ApplicationLog.WriteError(ex);
                    olkApp = MarshalEx.GetActiveObject("Outlook.Application");
                }
            }
            catch (COMException ex)
            {
                ApplicationLog.WriteError(ex);
                // A COMException from either attach attempt lands here, so a new Outlook instance
                // is created instead.
                olkApp = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application")!)!;
            }

#pragma warning disable IL2075
            // The explorer object is needed later because folders chosen by id are resolved
            // through its GetFolderFromID.
            var olkView = olkApp.GetType().InvokeMember("ActiveExplorer", System.Reflection.BindingFlags.GetProperty, null, olkApp, Array.Empty<object>());
#pragma warning restore IL2075
            var result = new List<Activity>();
            var groups = new OutlookGroups();

            var outlookNameSpace = InvokeMember(olkApp, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");
            try
            {
                // Category groups go into the shared list before any calendar default group, so
                // GetGroup finds them first. If reading categories throws a COMException, that is
                // ignored and only calendar defaults remain.
                var outlookCategories = (IEnumerable)InvokeMember(outlookNameSpace, "Categories", BindingFlags.GetProperty, Array.Empty<object>());
                foreach (var outlookCategory in outlookCategories)
                {
                    var group = getNewGroup();
                    group.DisplayName = InvokeMember(outlookCategory, "Name", BindingFlags.GetProperty, Array.Empty<object>()).ToString();
                    group.DisplayKey = group.DisplayName;
                    group.Color = OutlookGroups.MapOutlookColorToColor((int)InvokeMember(outlookCategory, "Color", BindingFlags.GetProperty, Array.Empty<object>()));
                    group.SourceId = group.DisplayName;
                    groups.Add(group);
                }
                Marshal.ReleaseComObject(outlookCategories);
            }
            catch (COMException)
            {
            }

            // The date bounds are formatted with the current culture's "g" pattern. Outlook
            // returns items starting before `to` and ending after `from`, and the loop below
            // filters them again.
            var filter = $"[Start] < \'{to:g}\' and [End] > \'{from:g}\'";

            foreach (var olCal in outlookCalendars)
            {
                object calendarFolder;
                // A calendar with no id means the namespace's default folder for constant 9;
                // otherwise the folder is looked up by its entry id.
                if (olCal.OutlookCalendarId == null)
                    calendarFolder = InvokeMember(outlookNameSpace, "GetDefaultFolder", BindingFlags.InvokeMethod, 9);
                else
                    calendarFolder = InvokeMember(olkView, "GetFolderFromID", BindingFlags.InvokeMethod, olCal.OutlookCalendarId);
                var outlookItems = InvokeMember(calendarFolder, "Items", BindingFlags.InvokeMethod, null);

                {
                    var group = getNewGroup();
                    group.DisplayName = olCal.Name;
                    group.DisplayKey = group.DisplayName;
                    // SetDefaultGroup replaces the previous calendar's default in the shared list.
                    // Items without a matching category therefore fall to the calendar currently
                    // being read.
                    groups.SetDefaultGroup(group);
                    group.Color = olCal.Color;
                    group.SourceId = olCal.OutlookCalendarId;
                }

                // Expanding recurring occurrences needs the collection sorted by Start, so Sort
                // must run before IncludeRecurrences is set.
                InvokeMember(outlookItems, "Sort", BindingFlags.InvokeMethod, "[Start]", false);
                InvokeMember(outlookItems, "IncludeRecurrences", BindingFlags.SetProperty, true);

                var outlookRestricted = InvokeMember(outlookItems, "Restrict", BindingFlags.InvokeMethod, filter);
                var outlookItem = InvokeMember(outlookRestricted, "GetFirst", BindingFlags.InvokeMethod, null);
                // Subject groups are rebuilt for each calendar, keyed by lower-cased subject.
                // "Standup" and "standup" share one group, but the same subject in two calendars
                // gets two groups.
                var subjectGroups = new Dictionary<string, Group>();

                while (outlookItem != null)
                {
                    var startTime = (DateTime)outlookItem.GetType().InvokeMember("Start", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null);
                    var endTime = (DateTime)outlookItem.GetType().InvokeMember("End", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null);
                    var allDayEvent = (bool)outlookItem.GetType().InvokeMember("AllDayEvent", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null);
                    // Timed items are kept unless they lie wholly outside the window or have zero
                    // or negative length. All-day items are kept only when their unshifted start
                    // is on or before the window's start date under dayStartShift.
                    if (!allDayEvent && !(startTime > to || endTime < from || startTime >= endTime) ||
                        allDayEvent && DateTimeHelper.FromUnshiftedDateTime(startTime) <= from.AsStartDate(dayStartShift))
                    {
                        var subject = outlookItem.GetType().InvokeMember("Subject", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();

                        var details = outlookItem.GetType().InvokeMember("Body", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();
                        var location = outlookItem.GetType().InvokeMember("Location", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();

                        var activity = getNewActivity();
                        var itemId = outlookItem.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();
                        activity.SourceId = itemId;
                        // For example, subject "Review" with location "Room 2" is shown as "Review
                        // (Room 2)".
                        activity.DisplayName = subject + (!string.IsNullOrEmpty(location) ? $" ({location})" : string.Empty);

                        var categories = outlookItem.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();

                        if (useCategories)
                        {
                            // GetGroup matches only the first listed category and returns the
                            // calendar's default when there is none or no match.
                            activity.Group = groups.GetGroup(categories);
                        }
                        else
                        {
                            // The first item with a new subject creates its group. Its colour is
                            // derived from the subject text, and later items with that subject
                            // reuse the group.
                            if (!subjectGroups.TryGetValue(subject.ToLower(), out var calendarGroup))
                            {
                                calendarGroup = getNewGroup();
                                calendarGroup.DisplayName = subject;
                                calendarGroup.DisplayKey = calendarGroup.DisplayName;
                                calendarGroup.Color = RandomColorGenerator.GetRandomColor(subject);
                                calendarGroup.SourceId = subject;
                                subjectGroups.Add(subject.ToLower(), calendarGroup);
                            }

                            activity.Group = subjectGroups[subject.ToLower()];
                        }

                        // The tooltip is built from location and body. For example, "Room 2" with
                        // body "Agenda" gives "Location: Room 2", a newline, then "Agenda".
                        // Location alone gives "Location: Room 2", and neither gives an empty
                        // string.
                        var tooltip = !string.IsNullOrEmpty(location) && !string.IsNullOrEmpty(details) ? $"Location: {location}{Environment.NewLine}{details}" : !string.IsNullOrEmpty(location) ? $"Location: {location}" : !string.IsNullOrEmpty(details) ? details : string.Empty;

                        activity.TooltipDescription = tooltip;
                        activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(tooltip);
                        // This replaces the raw tooltip assigned two lines above with the
                        // plugin-formatted text.
                        activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(tooltip);

                        // All-day items span the whole requested window and are marked inactive.
                        if (allDayEvent)
                        {
                            activity.StartTime = from;
                            activity.EndTime = to;
                            activity.IsActive = false;
                        }
                        else
                        {
                            // Timed items are clipped to the window. For example, an 08:00–10:00
                            // item with a 09:00–17:00 window becomes 09:00–10:00.
                            activity.StartTime = from > startTime ? from : startTime;
                            activity.EndTime = to < endTime ? to : endTime;
                        }

                        result.Add(activity);
                    }

                    // Each item is released before moving on, whether or not it was kept.
                    Marshal.ReleaseComObject(outlookItem);
                    outlookItem = InvokeMember(outlookRestricted, "GetNext", BindingFlags.InvokeMethod, null);
                }

                Marshal.ReleaseComObject(outlookRestricted);
                Marshal.ReleaseComObject(outlookItems);
                Marshal.ReleaseComObject(calendarFolder);
            }

            Marshal.ReleaseComObject(outlookNameSpace);
            Marshal.ReleaseComObject(olkView);
            return result.ToArray();
        }
        finally
        {
            if (olkApp != null)
                Marshal.ReleaseComObject(olkApp);
        }
    }

    //see https://learn.microsoft.com/en-us/office/vba/api/outlook.olitemtype
    public static List<OutlookCalendarFolder> GetAllCalendarFolders()
    {
        //http://msdn.microsoft.com/en-us/library/aa210971(v=office.11).aspx
        object olkApp = null;
        try
        {
            // Unlike GetEvents, this always creates an Outlook instance rather than first
            // attaching to a running one.
            olkApp = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application")!)!;
            var outlookNameSpace = olkApp.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod, null, olkApp, new object[] { "MAPI" });
            var outlookFolders = outlookNameSpace.GetType().InvokeMember("Folders", System.Reflection.BindingFlags.GetProperty, null, outlookNameSpace, Array.Empty<object>());
            var result = new List<OutlookCalendarFolder>();
            // The walk starts at the namespace's top-level folders with an empty prefix and level
            // 0.
            GetOutlookFolders(result, "", outlookFolders, 0);
            Marshal.ReleaseComObject(outlookNameSpace);
            Marshal.ReleaseComObject(outlookFolders);
            return result;
        }
        finally
        {
            if (olkApp != null)
                Marshal.ReleaseComObject(olkApp);
        }
    }

    /// <summary>
    /// Appends matching folders from one folder collection to olFolders, then recurses into
    /// subfolders with the folder's path as the new prefix.
    /// </summary>
    private static void GetOutlookFolders(List<OutlookCalendarFolder> olFolders, string prefix, object olkFolders, int level)
    {
        var olkFolder = olkFolders.GetType().InvokeMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null, olkFolders, Array.Empty<object>());

        while (olkFolder != null)
        {
            try
            {
                var olType = olkFolder.GetType().InvokeMember("DefaultItemType", System.Reflection.BindingFlags.GetProperty, null, olkFolder, Array.Empty<object>());
                var name = olkFolder.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, olkFolder, Array.Empty<object>());

                // Only folders whose DefaultItemType is 1 are added, named by their full path,
                // such as "Mailbox\Calendar\Team".
                if ((int)olType == 1)
                {
                    var id = olkFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, olkFolder, Array.Empty<object>());
                    olFolders.Add(new OutlookCalendarFolder
                    {
                        Name = string.IsNullOrEmpty(prefix) ? name.ToString() : prefix + @"\" + (name?.ToString()),
                        Id = id.ToString()
                    });
                }

                var objFolders = olkFolder.GetType().InvokeMember("Folders", System.Reflection.BindingFlags.GetProperty, null, olkFolder, Array.Empty<object>());
                // Levels 0 and 1 are always searched. Deeper levels are searched only beneath
                // folders of item type 1, which limits how far the tree is walked.
                if ((int)olType == 1 || level <= 1) 
                    GetOutlookFolders(olFolders, string.IsNullOrEmpty(prefix) ? name.ToString() : prefix + @"\" + (name?.ToString()), objFolders, level + 1);
                Marshal.ReleaseComObject(objFolders);
            }
            catch (Exception ex)
            {
                // A failure on one folder is logged and skipped, so the rest of its siblings are
                // still listed.
                ApplicationLog.WriteError(ex);
            }
            finally
            {
                // The current folder is released and the next sibling fetched in finally, so the
                // loop advances even after an error.
                Marshal.ReleaseComObject(olkFolder);
                olkFolder = olkFolders.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null, olkFolders, Array.Empty<object>());
            }
        }
    }

    /// <summary>
    /// Calls a property or method by name on a COM object through reflection, passing args as the
    /// call's arguments.
    /// </summary>
    private static object InvokeMember(object target, string name, BindingFlags flags, params object[] args)
    {
        return target.GetType().InvokeMember(name, flags, null, target, args);
    }
}
