using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Plugins.Acrobat
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.All)]
    public class AcrobatRetreiver : DocumentRetreiverBase
    {
        private string lastTitle;
        private DocumentInfo lastInfo;

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "Acrobat", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            // The COM lookup runs only when the window title changes; an unchanged title returns
            // the cached result, including a cached null.
            if (lastTitle == application.WindowTitle)
            {
                return lastInfo;
            }
            else
            {
                lastInfo = GetTitle();
                lastTitle = application.WindowTitle;
                return lastInfo;
            }
        }

        DocumentInfo GetTitle()
        {
            object acroApp = null;
            object acroAVDoc = null;
            object pdDoc = null;
            object info = null;

            try
            {
                // Creates or attaches to the application through its registered COM ProgID; this
                // throws if the ProgID is not registered, and the catch below logs it.
                acroApp = Activator.CreateInstance(Type.GetTypeFromProgID("AcroExch.App"));
                acroAVDoc = GetProperty(acroApp, "GetActiveDoc", BindingFlags.InvokeMethod);

                if (acroAVDoc == null)
                {
                    Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteInfo("Cannot read Acrobat");
                    return null;
                }

                pdDoc = GetProperty(acroAVDoc, "GetPDDoc", BindingFlags.InvokeMethod);
                info = GetProperty(pdDoc, "GetFileName", BindingFlags.InvokeMethod);
                object fileName = GetProperty(info, "path", BindingFlags.GetProperty);
                if (fileName != null)
                {
                    string sInfo = fileName.ToString();
                    // Paths not starting with "/" produce no entry and fall through to return
                    // null.
                    if (sInfo.StartsWith("/"))
                    {
                        // Turns a path like "/C/dir/a.pdf" into "C:/dir/a.pdf" by taking the
                        // second character as the drive letter.
                        sInfo = sInfo.Substring(1, 1) + ":" + sInfo.Substring(2);
                        // One Replace already converts every slash, so this loop runs at most
                        // once.
                        while(sInfo.IndexOf('/') >= 0)
                        {
                            sInfo = sInfo.Replace('/', '\\');
                        }
                        return new DocumentInfo()
                        {
                            DocumentGroupName = Path.GetFileName(sInfo),
                            DocumentName = sInfo,
                            DocumentType = "Acrobat"
                        };
                    }
                }
            }
            catch (Exception exc)
            {
                Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteError(exc);
            }
            finally
            {
                // Releases in reverse order of acquisition so that each COM reference is freed
                // even when an earlier call threw.
                if (info != null)
                {
                    Marshal.ReleaseComObject(info);
                }
                if (pdDoc != null)
                {
                    Marshal.ReleaseComObject(pdDoc);
                }
                if (acroAVDoc != null)
                {
                    Marshal.ReleaseComObject(acroAVDoc);
                }
                if (acroApp != null)
                {
                    Marshal.ReleaseComObject(acroApp);
                }
            }

            return null;
        }

        /// <summary>
        /// Late-bound call through IDispatch, so member names must match the COM interface exactly.
        /// </summary>
        static object GetProperty(object target, string name, System.Reflection.BindingFlags invokeAttr, params object[] args)
        {
            return target.GetType().InvokeMember(name, invokeAttr, null, target, args);
        }
    }
}
