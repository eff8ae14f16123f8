using System;
using System.IO;
using System.Threading;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;
using Xunit;

namespace Plugins.Tests
{
    public class CustomTitleTests
    {
        [Fact]
        public void The_part_reports_that_its_hidden_strings_keep_it_from_loading_and_the_others_go_on()
        {
            Assert.Matches("^part Plugins.CustomTitle failed to load: .*hidden strings", Shared.LoadReport);
            Assert.Single(Shared.LoadReport.Trim().Split('\n'));
        }

        [Fact]
        public void The_rules_file_watcher_raises_changed_for_its_own_file_only_and_nothing_after_stop()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Plugins", "CustomTitle")).FullName;
            var rules = Path.Combine(folder, "rules.csv");
            var watcher = new CustomTitleFileWatcher(rules);
            var changes = 0;
            watcher.Changed += (_, _) => Interlocked.Increment(ref changes);
            watcher.Start();

            File.WriteAllText(Path.Combine(folder, "other.csv"), "x");
            Thread.Sleep(500);
            Assert.Equal(0, changes);

            File.WriteAllText(rules, "notepad\t(.*)");
            for (var i = 0; i < 50 && changes == 0; i++)
                Thread.Sleep(100);
            Assert.NotEqual(0, changes);

            watcher.Stop();
            var seen = changes;
            File.WriteAllText(rules, "notepad\t(x)");
            Thread.Sleep(500);
            Assert.Equal(seen, changes);
        }

        [Fact]
        public void The_recent_file_cache_answers_only_for_the_same_window_and_counts_its_retries()
        {
            var cache = new RecentFileCache();
            var window = new ApplicationInfo { ProcessName = "word", ProcessId = 5, WindowHandle = new IntPtr(1), WindowTitle = "a.docx" };
            var document = new DocumentInfo { DocumentGroupName = "a.docx", DocumentName = "C:\\a.docx" };

            cache.Cache(window, document);
            Assert.Same(document, cache.GetOrClearFromCache(window));
            Assert.Null(cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "word", ProcessId = 5, WindowHandle = new IntPtr(2), WindowTitle = "a.docx" }));
            Assert.Null(cache.GetOrClearFromCache(window));

            Assert.False(cache.CheckJumpListFileRetryExceeded());
            Assert.False(cache.CheckJumpListFileRetryExceeded());
            Assert.False(cache.CheckJumpListFileRetryExceeded());
            Assert.True(cache.CheckJumpListFileRetryExceeded());
            cache.Cache(window, document);
            Assert.Null(cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "word", ProcessId = 5, WindowHandle = new IntPtr(1), WindowTitle = "b.docx" }));
            Assert.False(cache.CheckJumpListFileRetryExceeded(false));
        }

        [Fact]
        public void A_rule_with_a_malformed_pattern_is_skipped_rather_than_failing_every_lookup()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Plugins", "CustomTitle")).FullName;
            File.WriteAllText(Path.Combine(folder, "rules.csv"), "notepad\t(unclosed" + Environment.NewLine + "notepad\t(x)\t\t\t(unclosed");
            using var retriever = new CustomTitleRetreiver(folder, folder, null);

            Assert.Null(retriever.GetDocument(new ApplicationInfo { ProcessName = "notepad", ProcessId = 5, WindowHandle = new IntPtr(1), WindowTitle = "x - Notepad" }));
        }
    }
}
