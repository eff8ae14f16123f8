/*
 * Holds at most one recent document for one window and counts failed jump-list lookups. A cached
 * document is served only while the base cache reports it up to date, the window handle is
 * unchanged and IsMatch accepts the application. Otherwise the document is discarded and the retry
 * counter reset. Each counted failure also discards the document.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    private CachedDocument cachedDocument;
    public int _retryCount;

    public void Cache(
      ApplicationInfo applicationInfo,
      DocumentInfo documentInfo)
    {
        cachedDocument = new CachedDocument(applicationInfo, documentInfo, (DocumentCacheOption) 4);
    }

    public DocumentInfo GetOrClearFromCache(
      ApplicationInfo applicationInfo)
    {
        if (cachedDocument == null)
            return null;
        if (cachedDocument.IsValidFor(applicationInfo))
            return cachedDocument.Document;
        cachedDocument = null;
        _retryCount = 0;
        return null;
    }

    /// <summary>
    /// Passing false only reads the limit without changing state. With the counter at 3, one more
    /// increment makes it 4 and returns true.
    /// </summary>
    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
        if (incrementCounter)
        {
            cachedDocument = null;
            this._retryCount += 1;
        }
        return this._retryCount > 3;
    }

    internal class CachedDocument : DocumentCache
    {
        private nint windowHandle;

        public nint WindowHandle
        {
            get => windowHandle;
            set => windowHandle = value;
        }

        public CachedDocument(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption option)
          : base(applicationInfo, documentInfo, option)
        {
            // The handle is captured at creation so a later focus on another window invalidates
            // the entry.
            WindowHandle = applicationInfo.WindowHandle;
        }

        public bool IsValidFor(ApplicationInfo applicationInfo)
        {
            if (IsUpToDate() && applicationInfo.WindowHandle.Equals(WindowHandle))
                return IsMatch(applicationInfo);
            return false;
        }
    }
}
