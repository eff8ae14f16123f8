/*
 * Raises Changed when one file appears, changes, is deleted or is renamed, or when its folder is
 * renamed. Start builds two FileSystemWatcher instances, one on the file's folder filtered to its
 * name and one on the folder above it for renames, and Stop unhooks and disposes both. Both
 * methods and the file-event handler share _lockObj, so Start can call Stop to replace old
 * watchers when it runs twice. Subscribers are kept in m_Changed, which is updated without
 * locking.
 */
using System;
using System.IO;
using System.Threading;
using Finkit.ManicTime.Shared.Logging;
namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        private readonly object _lockObj = new object();

        private readonly string _path;

        /// <summary>
        /// Splits the path once: for C:\Tools\Plugins\Title\title.txt the watched folder is
        /// C:\Tools\Plugins\Title, its parent is C:\Tools\Plugins and the filter is title.txt.
        /// </summary>
        public CustomTitleFileWatcher(string path)
        {
            _path = path;
            _fileDirectory = Path.GetDirectoryName(path);
            _parentFolderOfThePluginFolder = Path.GetDirectoryName(_fileDirectory);
            _fileName = Path.GetFileName(path);
        }

        public void Start()
        {
            lock (_lockObj)
            {
                // Stop runs first inside the same reentrant lock, so a second Start disposes the
                // previous watchers instead of leaving both sets raising events.
                Stop();
                try
                {
                    _fileWatcher = new FileSystemWatcher(_fileDirectory);
                    _fileWatcher.Changed += onCustomTitleFileChanged;
                    _fileWatcher.Deleted += onCustomTitleFileChanged;
                    _fileWatcher.Created += onCustomTitleFileChanged;
                    _fileWatcher.Renamed += onCustomTitleFileChanged;
                    _fileWatcher.Filter = _fileName;
                    _fileWatcher.EnableRaisingEvents = true;
                    _fileWatcher.IncludeSubdirectories = false;
                    _parentFolderWatcher = new FileSystemWatcher(_parentFolderOfThePluginFolder);
                    _parentFolderWatcher.Renamed += onCommunityPluginsFolderNameChanged;
                    _parentFolderWatcher.EnableRaisingEvents = true;
                    _parentFolderWatcher.IncludeSubdirectories = false;
                }
                catch (Exception ex)
                {
                    // Constructor failures are only logged, such as a path whose folder has no
                    // parent, which yields null; a watcher created before the failure stays
                    // active.
                    ApplicationLog.WriteError(ex);
                }
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                if (_fileWatcher != null)
                {
                    _fileWatcher.EnableRaisingEvents = false;
                    _fileWatcher.Changed -= onCustomTitleFileChanged;
                    _fileWatcher.Deleted -= onCustomTitleFileChanged;
                    _fileWatcher.Created -= onCustomTitleFileChanged;
                    _fileWatcher.Renamed -= onCustomTitleFileChanged;
                    _fileWatcher.Dispose();
                    _fileWatcher = null;
                }

                if (_parentFolderWatcher != null)
                {
                    _parentFolderWatcher.EnableRaisingEvents = false;
                    _parentFolderWatcher.Renamed -= onCommunityPluginsFolderNameChanged;
                    _parentFolderWatcher.Dispose();
                    _parentFolderWatcher = null;
                }
            }
        }

        private void onCustomTitleFileChanged(object sender, FileSystemEventArgs e)
        {
            lock (_lockObj)
            {
                // A null watcher means Stop already ran, so events still arriving from the
                // disposed watcher are dropped.
                if (_fileWatcher != null)
                {
                    // Only an event whose full path equals the watched path, ignoring case, is
                    // passed on.
                    if (0 == string.Compare(e.FullPath, _path, StringComparison.OrdinalIgnoreCase))
                    {
                        invokeChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Runs without taking the lock. Fires when the watched folder was renamed and the file
        /// exists under the new name, when another folder was renamed to the watched folder's name
        /// and holds the file, or when the renamed entry's old path equals the file's own path.
        /// </summary>
        private void onCommunityPluginsFolderNameChanged(object sender, RenamedEventArgs e)
        {
            if ((0 == string.Compare(e.OldFullPath, _fileDirectory, StringComparison.OrdinalIgnoreCase)
                    && File.Exists(Path.Combine(e.FullPath, _fileName)))
                || (0 == string.Compare(e.FullPath, _fileDirectory, StringComparison.OrdinalIgnoreCase)
                    && File.Exists(Path.Combine(e.FullPath, _fileName)))
                || 0 == string.Compare(e.OldFullPath, _path, StringComparison.OrdinalIgnoreCase))
            {
                invokeChanged();
            }
        }

        private void invokeChanged()
        {
            // m_Changed starts as an empty delegate, so invoking it with no subscribers does
            // nothing, and handlers run synchronously on the thread that raised the watcher event.
            m_Changed(this, EventArgs.Empty);
        }

        public event EventHandler Changed
        {
            add
            {
                EventHandler handler;
                EventHandler existingHandlers;
                // Lock-free add: combine onto a snapshot, then publish only if m_Changed still
                // holds that snapshot; if another add or remove replaced it meanwhile, the loop
                // retries with the new list so no subscriber is lost.
                do
                {
                    existingHandlers = m_Changed;
                    handler = (EventHandler)Delegate.Combine(existingHandlers, value);
                }
                while (existingHandlers != Interlocked.CompareExchange(ref m_Changed, handler, existingHandlers));
            }
            remove
            {
                EventHandler handler;
                EventHandler existingHandlers;
                // Same retry pattern as add; removing a handler that was never added leaves the
                // list unchanged.
                do
                {
                    existingHandlers = m_Changed;
                    handler = (EventHandler)Delegate.Remove(existingHandlers, value);
                }
                while (existingHandlers != Interlocked.CompareExchange(ref m_Changed, handler, existingHandlers));
            }
        }

        private EventHandler m_Changed = delegate
        {
        };

        private FileSystemWatcher _fileWatcher;

        private FileSystemWatcher _parentFolderWatcher;

        private readonly string _fileName;

        private readonly string _fileDirectory;

        private readonly string _parentFolderOfThePluginFolder;
    }
}
