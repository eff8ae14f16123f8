/*
 * Works out a document group and name for an application window by matching its window title
 * against tab-separated rules read from a local and a common rules file. The rules load on first
 * use, with local rules ahead of common ones. A watcher on the local file clears the loaded rules
 * when that file changes, so the next lookup reads both files again. GetDocument, the change
 * handler and Dispose share one lock. A lookup checks a per-window cache first, then tries the
 * rules for the window's process in order and returns on the first one that yields a non-empty
 * group label.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.Helpers;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(DocumentCacheOption = default(DocumentCacheOption), CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        private readonly string commonRulesDir;
        private readonly string localRulesDir;
        private readonly object synchronizationObject = new object();
        
        private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        private readonly RecentFileCache recentFileCache;
        /// <summary>
        /// Created on the first read of LocalRulesFilePath, so nothing is watched until rules are
        /// first loaded.
        /// </summary>
        private CustomTitleFileWatcher customTitleFileWatcher;
        private string localRulesFilePath;
        private string commonRulesFilePath;
        /// <summary>
        /// Null means the rules are not loaded or were cleared by FileChanged; the Rules property
        /// reloads them on its next read.
        /// </summary>
        private TitleRule[] rules;

        private string LocalRulesFilePath
        {
            get
            {
                // Reading this property has a side effect: its first read starts the file watcher.
                // ConfigureFileWatcher reads the property again, but by then the field is set, so
                // the call does not recurse.
                if (localRulesFilePath == null)
                {
                    localRulesFilePath = GetLocalRulesFilePath();
                    ConfigureFileWatcher();
                }
                return localRulesFilePath;
            }
        }

        private string CommonRulesFilePath => commonRulesFilePath ?? (commonRulesFilePath = GetCommonRulesFilePath());

        /// <summary>
        /// TitleRule does not override Equals, so Union compares by reference and removes nothing;
        /// it joins the two arrays with local rules first. Local rules are therefore tried before
        /// common ones.
        /// </summary>
        private TitleRule[] Rules => rules = rules ?? GetRules(LocalRulesFilePath).Union(GetRules(CommonRulesFilePath)).ToArray();

        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            this.commonRulesDir = commonRulesDir;
            this.recentFileCache = new RecentFileCache();
            this.localRulesDir = localRulesDir;
            this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        }

        public string GetCommonRulesFilePath()
        {
            return Path.Combine(commonRulesDir, "common.csv");
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(localRulesDir, "rules.csv");
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            lock (synchronizationObject)
            {
                if (Rules == null)
                    return null;

                var info = recentFileCache.GetOrClearFromCache(application);

                // We have processed that exact window title and found a doc info. We just return it from cache.
                if (info != null)
                    return info;

                // Rules are tried in file order, and process names match without regard to case.
                foreach (var rule in Rules.Where(r => 
                    string.Equals(application.ProcessName, r.ProcessName, StringComparison.OrdinalIgnoreCase)))
                {
                    string groupLabel = "";
                    string mainLabel = "";

                    // With a replacement, GetLabel rewrites every match in the title, and text
                    // that doesn't match is kept. For example, pattern "(.*) - Word" with
                    // replacement "$1" turns "Report.docx - Word" into "Report.docx". If nothing
                    // matches, the rule is skipped.
                    if (rule.GroupReplacement != null)
                    {
                        string projectLabel;
                        if (!GetLabel(application.WindowTitle, rule.GroupPattern, rule.GroupReplacement, out projectLabel))
                            continue;

                        groupLabel = projectLabel;
                    }
                    else
                    {
                        Match match;
                        try
                        {
                            match = System.Text.RegularExpressions.Regex.Match(application.WindowTitle, rule.GroupPattern);
                        }
                        catch (ArgumentException e)
                        {
                            // A malformed pattern skips only this rule, as GetLabel does.
                            ApplicationLog.WriteError(e);
                            continue;
                        }

                        if (match.Success
                            && match.Groups.Count >= 2)
                        {
                            // The first capture group that is non-empty after trimming becomes the
                            // label. For pattern "(.*) - (.*)" on the title " - Word", group 1
                            // trims to empty, so "Word" is used. With no match or no groups, the
                            // label stays empty and this rule cannot return.
                            for (var i = 1; i < match.Groups.Count; ++i)
                            {
                                groupLabel = match.Groups[i].ToString().Trim();
                                if (!string.IsNullOrEmpty(groupLabel))
                                    break;
                            }
                        }
                    }

                    // Without a name pattern, the document name is the same as the group label.
                    if (rule.NamePattern != null)
                    {
                        string documentLabel;
                        if (rule.NameReplacement != null)
                        {
                            if (!GetLabel(application.WindowTitle, rule.NamePattern, rule.NameReplacement,
                                out documentLabel))
                                continue;
                            mainLabel = documentLabel;
                        }
                        else
                        {
                            Match match;
                            try
                            {
                                match = System.Text.RegularExpressions.Regex.Match(application.WindowTitle,
                                    rule.NamePattern);
                            }
                            catch (ArgumentException e)
                            {
                                ApplicationLog.WriteError(e);
                                continue;
                            }

                            if (match.Success
                                && match.Groups.Count >= 2)
                            {
                                for (var i = 1; i < match.Groups.Count; ++i)
                                {
                                    mainLabel = match.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(mainLabel))
                                        break;
                                }
                            }
                        }
                    }
                    else
                       mainLabel = groupLabel;

                    // An empty group label lets the loop go on to the next rule for this process
                    // instead of returning.
                    if (!string.IsNullOrEmpty(groupLabel))
                    {
                        if (jumpListRecentFileRetriever.IsEnabled)
                        {
                            var (recentFilePath, isJumpListRetreived) = 
                                jumpListRecentFileRetriever.GetRecentFilePathDocument(groupLabel, application.ProcessId.Value);
                            var documentInfo = new DocumentInfo
                            {
                                DocumentGroupName = groupLabel,
                                DocumentName = recentFilePath ?? mainLabel,
                                DocumentType = "file"
                            };

                            // The result is cached only when the jump list was read and either
                            // gave a path or CheckJumpListFileRetryExceeded returned true.
                            // Otherwise the result is still returned but not cached, so the next
                            // call for this window runs the rules and the jump list lookup again.
                            if (isJumpListRetreived)
                            {
                                if (recentFilePath != null
                                    || recentFileCache.CheckJumpListFileRetryExceeded(true))
                                    recentFileCache.Cache(application, documentInfo);
                            }
                            return documentInfo;
                        }
                        else
                        {
                            var documentInfo = new DocumentInfo
                            {
                                DocumentGroupName = groupLabel,
                                DocumentName = mainLabel,
                                DocumentType = "file"
                            };

                            recentFileCache.Cache(application, documentInfo);

                            return documentInfo;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Sets label to the whole title with every match replaced. Returns true only if the
        /// evaluator ran, that is, if at least one match was found.
        /// </summary>
        private bool GetLabel(string windowTitle, string match, string replace, out string label)
        {
            try
            {
                var position = 0;
                label = System.Text.RegularExpressions.Regex.Replace(windowTitle, match, m =>
                {
                    position++;
                    return m.Result(replace);
                });

                return position > 0;
            }
            catch (Exception e)
            {
                label = null;

                ApplicationLog.WriteError(e);

                return false;
            }
        }

        public void Dispose()
        {
            // The watcher is taken and the field cleared under the lock so that no other thread
            // can stop or replace the same instance.
            CustomTitleFileWatcher watcher;
            lock (synchronizationObject)
            {
                watcher = customTitleFileWatcher;
                customTitleFileWatcher = null;
            }

            // Stopped outside the lock: a change event holds the watcher's lock while FileChanged
            // waits for this one, so stopping under it could deadlock both threads.
            if (watcher != null)
            {
                watcher.Stop();
                watcher.Changed -= FileChanged;
            }
        }


        /// <summary>
        /// Runs from the LocalRulesFilePath getter, which is read inside GetDocument's lock. Any
        /// earlier watcher is stopped first so that FileChanged is not subscribed twice.
        /// </summary>
        private void ConfigureFileWatcher()
        {
            try
            {
                DisableFileWatcherAndSubscriptions();

                customTitleFileWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);

                customTitleFileWatcher.Changed += FileChanged;
                customTitleFileWatcher.Start();
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }

        private void DisableFileWatcherAndSubscriptions()
        {
            if (customTitleFileWatcher != null)
            {
                customTitleFileWatcher.Stop();
                customTitleFileWatcher.Changed -= FileChanged;

                customTitleFileWatcher = null;
            }
        }

        /// <summary>
        /// Only the rules are cleared. Entries already in recentFileCache stay, so windows that
        /// were already resolved keep their cached result.
        /// </summary>
        private void FileChanged(object sender, EventArgs eventArgs)
        {
            lock (synchronizationObject)
            {
                rules = null;
            }
        }

        /// <summary>
        /// A missing file leaves content empty and yields no rules. Any read or parse error is
        /// logged and returns an empty array, so the other file's rules still load.
        /// </summary>
        private static TitleRule[] GetRules(string rulesFile)
        {
            try
            {
                string content = "";
                IOHelper.PerformIOActionWithRetry(() =>
                {
                    if (File.Exists(rulesFile))
                    {
                        content = File.ReadAllText(rulesFile, Encoding.UTF8);
                    }
                });

                // Rows split only on Environment.NewLine, so a file with another line ending is
                // read as one row. Rows starting with "#" are skipped, and a row needs a tab after
                // its first character. Because of that tab, parts[1] always exists.
                var result = content.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries)
                    .Where(r => !r.StartsWith("#") 
                                && r.IndexOfAny(new[] {'\t'}) > 0)
                    .Select(row =>
                    {
                        var parts = row.Split(new[] {'\t'}, StringSplitOptions.None);

                        // Column 0 is the process, 1 the group pattern, 4 the name pattern, 6 the
                        // name replacement and 7 the group replacement. Columns 2, 3 and 5 are not
                        // read.
                        return new TitleRule
                        {
                            ProcessName = parts[0].Trim(),
                            GroupPattern = parts[1].Trim(),
                            NamePattern = GetRuleColumn(parts, 4),
                            GroupReplacement = GetRuleColumn(parts, 7),
                            NameReplacement = GetRuleColumn(parts, 6)
                        };
                    }).ToArray();
                return result;
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                return new TitleRule[0];
            }
        }

        /// <summary>
        /// Returns null when the row is too short or the cell is blank after trimming. For example,
        /// a row with five cells gives null for index 6.
        /// </summary>
        internal static string GetRuleColumn(string[] parts, int index)
        {
            if (parts.Length <= index) 
                return null;

            string val = parts[index]?.Trim();
            if (val != null && !string.IsNullOrEmpty(val))
                return val;

            return null;
        }


        private class TitleRule
        {
            public string ProcessName { get; set; }
            public string GroupPattern { get; set; }
            public string NamePattern { get; set; }
            public string GroupReplacement { get; set; }
            public string NameReplacement { get; set; }
        }
    }
}
