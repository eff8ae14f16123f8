/*
 * Finds the most recently modified file listed in the Windows automatic jump lists whose name
 * matches a search text, and reports which jump list it came from. Parsed jump lists are kept per
 * app id, along with the write time of their source file. A refresh reparses only files written
 * since that time and drops entries older than the age cutoff. Once a match is found for a
 * process, its app id is remembered, so the next lookup for that process first refreshes and
 * searches only that one file. Calling SetIsEnabled(true) registers the code page encodings once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;
using JumpList;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

public class JumpListRecentFileRetriever
{
    private readonly TimeSpan maxAge = TimeSpan.FromDays(1);
    private readonly TimeSpan checkInterval = TimeSpan.FromHours(1.0);
    /// <summary>
    /// Jump lists with these app ids are never loaded by the full directory scan.
    /// </summary>
    private readonly string[] excludedAppIds = new string[2]{ StringTable.GetString(13330), StringTable.GetString(13347) };
    /// <summary>
    /// Keyed by the app id taken from the jump list file name; the timestamp is that file's last
    /// write time at load.
    /// </summary>
    private readonly Dictionary<string, AutomaticDestinationWithTimestamp> destinationsByAppId = new Dictionary<string, AutomaticDestinationWithTimestamp>();
    /// <summary>
    /// Maps a process id to the app id of the jump list where a match was last found for it.
    /// </summary>
    private readonly LruCache<int, string> appIdCache = new LruCache<int, string>(15, TimeSpan.FromHours(48.0), null, null, null, false);
    private readonly object syncRoot = new object();
    private bool encodingsRegistered;
    private bool isEnabled;

    public bool IsEnabled
    {
        get => isEnabled;
        private set => isEnabled = value;
    }

    public void SetIsEnabled(bool enabled)
    {
        IsEnabled = enabled;
        if (!enabled)
            return;
        RegisterEncodings();
    }

    /// <summary>
    /// The path of the newest recent file that matches the search text, or null, and whether the
    /// jump lists could be read. The jump list last found for the process is searched first.
    /// </summary>
    public (string, bool) GetRecentFilePathDocument(string searchText, int processId)
    {
        try
        {
            AutomaticDestinationWithTimestamp cachedDestination = GetCachedDestination(processId);
            (string appId, string path, DateTimeOffset? _) = cachedDestination != null ? FindRecentFile(cachedDestination, searchText) : FindRecentFile(searchText);
            // The app id is remembered only when a match was found, so a miss leaves any earlier
            // mapping in place.
            if (appId != null)
                appIdCache[processId] = appId;
            // The true flag means the jump lists were read, even when no file matched; any
            // exception, such as a missing folder, yields (null, false) instead.
            return (path, true);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            return (null, false);
        }
    }

    private (string, string, DateTimeOffset?) FindRecentFile(string searchText)
    {
        RefreshDestinations();
        return FindInDestinations(searchText, destinationsByAppId.Values.ToArray());
    }

    private (string, string, DateTimeOffset?) FindRecentFile(
      AutomaticDestinationWithTimestamp destination,
      string searchText)
    {
        RefreshDestinations(destination);
        (string, string, DateTimeOffset?) result = FindInDestinations(searchText, destination);
        // A miss in the process's own jump list falls back to a full scan, which also refreshes
        // every other destination.
        return result.Item2 != null ? result : FindRecentFile(searchText);
    }

    private AutomaticDestinationWithTimestamp GetCachedDestination(int processId)
    {
        string appId = appIdCache.GetValueOrDefault(processId);
        return appId == null ? null : destinationsByAppId.GetValueOrDefault(appId);
    }

    private (string, string, DateTimeOffset?) FindInDestinations(
      string searchText,
      params AutomaticDestinationWithTimestamp[] destinations)
    {
        // Each entry is paired with its list's app id and kept if its path contains the search
        // text, ignoring case. An entry that throws while being built is dropped. The rest are
        // sorted newest first, and the first one whose file name passes IsPathUnder wins. The
        // result is (app id, full path, last modified), or three nulls.
        return destinations.SelectMany(destination => destination.AutomaticDestination.DestListEntries.Select(x => new Pair<AutoDestList, string>(x, destination.AutomaticDestination.AppId.AppId))).Where(x => x.First.Path.Contains(searchText, StringComparison.OrdinalIgnoreCase)).Select(entry =>
        {
            try
            {
                return new Quadruple<string, string, DateTimeOffset, string>(entry.First.Path, Path.GetFileName(entry.First.Path), entry.First.LastModified, entry.Second);
            }
            catch (Exception)
            {
                return null;
            }
        }).Where(entry => entry != null).OrderByDescending(entry => entry.Third).ToArray().FirstOrDefault(entry => IsPathUnder(entry.Second, searchText)) is Quadruple<string, string, DateTimeOffset, string> match ? (match.Fourth, match.First, new DateTimeOffset?(match.Third)) : (null, null, null);
    }

    private void RefreshDestinations(AutomaticDestinationWithTimestamp destination = null)
    {
        // With a destination, only its source file is listed, and it is not filtered by
        // ShouldLoad.
        JumpListEntry[] entries = GetJumpListEntries(destination?.AutomaticDestination.SourceFile);
        for (int index = 0; index < entries.Length; ++index)
        {
            JumpListEntry entry = entries[index];
            AutomaticDestinationWithTimestamp destinationWithTimestamp = destinationsByAppId.GetValueOrDefault(entry.AppId);
            if (destinationWithTimestamp != null)
            {
                // The parse is skipped when the file has not been written since it was last
                // loaded.
                if (entry.LastWriteTime <= destinationWithTimestamp.Timestamp)
                    continue;
            }
            AutomaticDestination automaticDestination;
            try
            {
                automaticDestination = JumpList.JumpList.LoadAutoJumplist(entry.FilePath);
            }
            catch (Exception ex)
            {
                // A corrupt or locked file is skipped and tried again on the next refresh; the
                // other files and the expiry cleanup go on.
                ApplicationLog.WriteError(ex);
                continue;
            }
            destinationsByAppId[entry.AppId] = new AutomaticDestinationWithTimestamp(automaticDestination, entry.LastWriteTime);
        }
        // Expired keys are copied to an array first, because removing from the dictionary while
        // enumerating its values would throw.
        foreach (string key in destinationsByAppId.Values.Where(IsExpired).Select(x => x.AutomaticDestination.AppId.AppId).ToArray())
            destinationsByAppId.Remove(key);
    }

    private JumpListEntry[] GetJumpListEntries(string sourceFile)
    {
        if (sourceFile == null)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent", "AutomaticDestinations");
            FileInfo[] files = new DirectoryInfo(path).GetFiles("*.automaticDestinations-ms");
            // The age and excluded-app filters are applied only on this full-scan path.
            return files.Select(file => JumpListEntry.FromPath(file.FullName, file.LastWriteTime)).Where(ShouldLoad).ToArray();
        }
        return new[]
        {
            JumpListEntry.FromPath(sourceFile, new FileInfo(sourceFile).LastWriteTime)
        };
    }

    private void RegisterEncodings()
    {
        lock (syncRoot)
        {
            if (this.encodingsRegistered)
                return;
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            this.encodingsRegistered = true;
        }
    }

    internal static bool IsPathUnder(string fileName, string searchText)
    {
        if (string.IsNullOrEmpty(fileName))
            return false;
        if (fileName.StartsWith(searchText, StringComparison.OrdinalIgnoreCase))
        {
            string suffix = fileName.Substring(searchText.Length);
            // A match is either an exact name match, where the suffix is empty, or a suffix that
            // starts with the table string and holds at most one colon, since IndexOf and
            // LastIndexOf agree only for zero or one colon. For example, fileName "notes.txt" with
            // searchText "notes.txt" gives an empty suffix and returns true.
            if ((suffix.StartsWith(StringTable.GetString(13402)) && suffix.LastIndexOf(':') == suffix.IndexOf(':')) || suffix == string.Empty)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The cutoff is midnight today minus maxAge, so with one day anything written before the start
    /// of yesterday is expired.
    /// </summary>
    private bool IsExpired(AutomaticDestinationWithTimestamp destination) => destination.Timestamp < DateTime.Today.Subtract(maxAge);

    private bool ShouldLoad(JumpListEntry entry)
    {
        return entry.LastWriteTime > DateTime.Today.Subtract(maxAge) && !excludedAppIds.Contains(entry.AppId);
    }

    internal class JumpListEntry
    {
        private readonly string filePath;
        private readonly string appId;
        private readonly DateTime lastWriteTime;

        public string FilePath => filePath;

        public string AppId => appId;

        public DateTime LastWriteTime => lastWriteTime;

        public JumpListEntry(string name, string baseName, DateTime writeTime)
        {
            filePath = name;
            appId = baseName;
            lastWriteTime = writeTime;
        }

        public static JumpListEntry FromPath(string name, DateTime lastWriteTime)
        {
            // The app id is the file name without its extension, e.g.
            // "abc.automaticDestinations-ms" gives "abc".
            return new JumpListEntry(name, Path.GetFileNameWithoutExtension(name), lastWriteTime);
        }
    }
}
