/*
 * Runs a WebSocket server on the loopback address, port 9293, that takes JSON messages describing
 * the document a process is showing and keeps the latest one in two LRU caches, one keyed by
 * process id and one by lowercased process name. The host reads these through
 * SocketDocumentRetreiver, which turns a cached message into DocumentInfo, and through
 * SocketStatusProvider, which turns its private flag into an ApplicationStatus. Both look up by id
 * first and fall back to process name. The caches are created in the DocumentSocketServer
 * constructor, so lookups depend on a retriever having been constructed first. A 10-second timer
 * keeps retrying the server start.
 */
using System;
using WebSocketSharp;
using WebSocketSharp.Server;
using System.Timers;
using System.Collections.Generic;
using Finkit.ManicTime.Shared;
using Newtonsoft.Json;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using Finkit.ManicTime.Shared.Enums;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Net;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.Socket
{
    /// <summary>
    /// Shape of each JSON message. A non-null ProcessId selects the id cache, and a null
    /// DocumentType makes Url the document, read as an address.
    /// </summary>
    public class BrowserMessage
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }

        public string Title { get; set; }
        public bool? IsPrivate { get; set; }
        public string Url { get; set; }

        public string DocumentType { get; set; }
        public string Document { get; set; }
        public string DocumentName { get; set; }
        public string DocumentGroup { get; set; }
    }

    public class DocumentSocketServer
    {
        /// <summary>
        /// Filled by messages that carry a ProcessId. Each new message for the same id replaces the
        /// older one.
        /// </summary>
        public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
        /// <summary>
        /// Filled by messages without a ProcessId, keyed by the sender's process name in lowercase.
        /// </summary>
        public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

        int _port;
        WebSocketServer _server;

        public DocumentSocketServer()
        {
            _port = 9293;
            var timeout = TimeSpan.FromMinutes(1);

            DocumentCacheById = new LruCache<int?, BrowserMessage>(null, timeout);
            DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(null, timeout);

            // Fires every 10 seconds and calls StartSocket, so a server whose start failed, for
            // example on a busy port, is tried again.
            var timer = new System.Timers.Timer()
            {
                AutoReset = true,
                Interval = 10_000
            };

            timer.Elapsed += Timer_Elapsed;
            timer.Start();
            // Called directly so the server can listen before the first timer tick.
            StartSocket();
        }

        public static DocumentInfo GetDocument(string processName, int? processId)
        {
            var message = GetContext(processName, processId);

            if (message == null) return null;

            return GetDocumentFromMessage(message);
        }

        /// <summary>
        /// Address messages derive the name from the parsed URI and the group from its host. For a
        /// Folder document, a document of C:\Work\Reports gives that name and the group Reports. A
        /// name that can't be worked out returns null rather than a partial DocumentInfo.
        /// </summary>
        private static DocumentInfo GetDocumentFromMessage(BrowserMessage message)
        {
            if(message.DocumentType == null)
            {
                return GetDocumentFromUrl(message);
            }

            var documentType = message.DocumentType;
            var name = message.DocumentName ?? GetDocumentName(message.Document, documentType);
            if (name == null) return null;
            var groupName = message.DocumentGroup ?? GetGroupName(name, documentType);

            return new DocumentInfo()
            {
                DocumentGroupName = groupName,
                DocumentName = name,
                DocumentType = documentType,
                Title = message.Title,
            };
        }

        private static DocumentInfo GetDocumentFromUrl(BrowserMessage message)
        {
            // Sets DocumentType to Address before re-entering, so the next call takes the typed
            // branch and the recursion stops after one step.
            message.Document = message.Url;
            message.DocumentType = DocumentTypes.Address;

            return GetDocumentFromMessage(message);
        }

        /// <summary>
        /// Only Address documents are parsed. An unparsable address yields null, which makes the
        /// caller return no document.
        /// </summary>
        private static string? GetDocumentName(string document, string documentType)
        {

            if (documentType == DocumentTypes.Address)
            {
                var uri = UriParserHelper.TryParse(document);

                if (uri == null) return null;

                return uri.ToString();
            }

            return document;
        }
        /// <summary>
        /// A Folder path ending in a separator gives an empty group, because Path.GetFileName
        /// returns an empty string there.
        /// </summary>
        private static string? GetGroupName(string documentName, string documentType)
        {
            if (documentType == DocumentTypes.Address)
            {
                var uri = UriParserHelper.TryParse(documentName);

                if (uri == null) return null;

                return uri.Host;
            }

            if (documentType == DocumentTypes.Folder)
            {
                return Path.GetFileName(documentName);
            }

            return documentName;
        }

        /// <summary>
        /// Keys are lowercased to match GetContext, which also lowercases the mapped value, so all
        /// five names look up the cache key code.
        /// </summary>
        public static Dictionary<string, string> _mapProcessNames = new()
        {
            { "Trae".ToLower(), "Code" },
            { "Windsurf".ToLower(), "Code" },
            { "VSCodium".ToLower(), "Code" },
            { "Cursor".ToLower(), "Code" },
            { "Antigravity".ToLower(), "Code" }
        };

        /// <summary>
        /// Null means no cached message. A cached message can still give null if its sender left
        /// IsPrivate out.
        /// </summary>
        public static bool? IsPrivate(string processName, int? processId)
        {
            var message = GetContext(processName, processId);
            if (message == null) return null;

            return message.IsPrivate;

        }

        private static BrowserMessage? GetContext(string processName, int? processId)
        {
            var value = DocumentCacheById.GetValueOrDefault(processId);

            //fallback for electron based browsers  .. 

            if (value == null) 
            {
                // With no mapping, the lowercased name is the key itself, so MyApp looks up myapp.
                var processValue = _mapProcessNames.GetValueOrDefault(processName.ToLower())?.ToLower() ?? processName.ToLower();
                value = DocumentCacheByProcessName.GetValueOrDefault(processValue);
            }

            return value;
        }

        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            StartSocket();
        }

        /// <summary>
        /// Builds the server only once, then on later calls only starts it if it isn't listening.
        /// Start exceptions are swallowed so the timer can retry.
        /// </summary>
        private void StartSocket()
        {
            if (_server == null)
            {
                _server = new WebSocketServer(IPAddress.Loopback, _port);
                // Forwards the library's log output to the application's debug log, wrapped as an
                // exception.
                _server.Log.Output = (e, s) =>
                {
                    ApplicationLog.WriteDebug(new System.Exception(e.ToString()));
                };
                _server.KeepClean = true;

                _server.AddWebSocketService<DocumentExtension>("/");
            }

            if (_server.IsListening) return;

            try
            {
                _server.Start();
            }
            catch (System.Exception ex)
            {
                //port busy ..
            }
        }
    }


    /// <summary>
    /// One instance serves each session on the root path. IgnoreExtensions makes the server ignore
    /// extensions the client asks for in the handshake.
    /// </summary>
    public class DocumentExtension : WebSocketBehavior
    {
        public DocumentExtension()
        {
            IgnoreExtensions = true;
        }

        /// <summary>
        /// Each message only overwrites the cache entry for its key. Nothing is removed on close,
        /// so an entry stays until the cache drops it.
        /// </summary>
        protected override void OnMessage(MessageEventArgs e)
        {
            var message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);

            if (message.ProcessId == null)
            {
                DocumentSocketServer.DocumentCacheByProcessName[message.ProcessName.ToLower()] = message;
            }
            else
            {
                DocumentSocketServer.DocumentCacheById[message.ProcessId.Value] = message;
            }
        }

        protected override void OnOpen()
        {
        }

        protected override void OnClose(CloseEventArgs e)
        {
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
        }
    }

    public class SocketDocumentRetreiver : IDocumentRetreiver
    {
        DocumentSocketServer _server;

        /// <summary>
        /// Constructing the retriever starts the server and creates the shared caches.
        /// </summary>
        public SocketDocumentRetreiver()
        {
            _server = new DocumentSocketServer();
        }

        public DocumentInfo? GetDocument(ApplicationInfo? application)
        {
            return DocumentSocketServer.GetDocument(application!.ProcessName, application.ProcessId);
        }
    }

    public class SocketPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // The retriever is built right here at registration, so the server starts while
            // services are being configured, not on first use.
            services.AddSingleton<IDocumentRetreiver>(new SocketDocumentRetreiver());
            services.AddSingleton<IApplicationStatusProvider, SocketStatusProvider>();
        }
    }

    [ApplicationStatusProvider(ApplicationStatusPriority = ApplicationStatusPriority.High)]
    public class SocketStatusProvider : IApplicationStatusProvider
    {
        /// <summary>
        /// True maps to IncognitoMode, false to Other, and an absent message or flag returns null.
        /// </summary>
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            var info = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);

            if (info != null)
            {
                if (info == true) return ApplicationStatus.IncognitoMode;

                return ApplicationStatus.Other;
            }

            return null;
        }
    }
}
