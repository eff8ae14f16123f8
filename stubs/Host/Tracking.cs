// Stand-in for the host's SDK: what the parts use from its application tracking (documents and
// window status). The host itself is not here; see ../../README.md.
using System;

namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public int? ProductMajorPart { get; set; }
        public string WindowTitle { get; set; }
        public IntPtr WindowHandle { get; set; }
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public int? ProductMajorPart { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentGroupName { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
        public string Title { get; set; }
    }

    /// <summary>How the host may cache a retriever's answer: by process, by window title, or both.</summary>
    [Flags]
    public enum DocumentCacheOption
    {
        None = 0,
        ByProcess = 1,
        ByTitle = 4,
        All = ByProcess | ByTitle
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public int CallOrder { get; set; } = 1;
        public DocumentCacheOption DocumentCacheOption { get; set; }
    }

    /// <summary>A retriever's answer, kept while it is recent and the window still matches by the option.</summary>
    public class DocumentCache
    {
        private static readonly TimeSpan MaxAge = TimeSpan.FromMinutes(1);
        private readonly ApplicationInfo application;
        private readonly DocumentCacheOption option;
        private readonly DateTime created = DateTime.UtcNow;

        public DocumentCache(ApplicationInfo application, DocumentInfo document, DocumentCacheOption option)
        {
            this.application = application;
            this.option = option;
            Document = document;
        }

        public DocumentInfo Document { get; }

        public bool IsUpToDate() => DateTime.UtcNow - created < MaxAge;

        public bool IsMatch(ApplicationInfo other) =>
            (!option.HasFlag(DocumentCacheOption.ByProcess) || other.ProcessName == application.ProcessName && other.ProcessId == application.ProcessId)
            && (!option.HasFlag(DocumentCacheOption.ByTitle) || other.WindowTitle == application.WindowTitle);
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public interface IApplicationStatusProvider
    {
        ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking.ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking
{
    public enum ApplicationStatus
    {
        Other,
        Normal,
        Maximized,
        IncognitoMode
    }

    public enum ApplicationStatusPriority
    {
        Normal,
        High
    }

    public enum ApplicationStatusCacheOption
    {
        Default,
        None
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusPriority ApplicationStatusPriority { get; set; }
        public ApplicationStatusCacheOption ApplicationStatusCacheOption { get; set; }
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>Asks GetDocumentInfo only for the process that CheckForProcess accepts.</summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) => CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);
    }
}
