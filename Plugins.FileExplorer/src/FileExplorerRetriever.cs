using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Finkit.ManicTime.Shared.Enums;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Plugins.FileExplorer;

/// <summary>
/// Answers the folder that a file manager window shows, read late-bound through the shell's
/// automation object.
/// </summary>
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.All)]
public class FileExplorerRetriever : DocumentRetreiverBase
{
    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return string.Equals(application.ProcessName, "explorer", StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        object shell = null;
        object windows = null;
        try
        {
            shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
            windows = GetProperty(shell, "Windows", BindingFlags.InvokeMethod);
            int count = (int)GetProperty(windows, "Count", BindingFlags.GetProperty);
            for (int i = 0; i < count; i++)
            {
                object window = null;
                object document = null;
                object folder = null;
                object folderItem = null;
                try
                {
                    window = GetProperty(windows, "Item", BindingFlags.InvokeMethod, i);
                    // The shell lists browser windows too; only the one with the application's
                    // window handle is read.
                    if (window == null || Convert.ToInt64(GetProperty(window, "HWND", BindingFlags.GetProperty)) != application.WindowHandle.ToInt64())
                        continue;
                    document = GetProperty(window, "Document", BindingFlags.GetProperty);
                    folder = GetProperty(document, "Folder", BindingFlags.GetProperty);
                    folderItem = GetProperty(folder, "Self", BindingFlags.GetProperty);
                    string path = (string)GetProperty(folderItem, "Path", BindingFlags.GetProperty);
                    if (string.IsNullOrEmpty(path))
                        return null;
                    return new DocumentInfo()
                    {
                        DocumentGroupName = Path.GetFileName(path.TrimEnd('\\')),
                        DocumentName = path,
                        DocumentType = DocumentTypes.Folder
                    };
                }
                finally
                {
                    foreach (object comObject in new[] { folderItem, folder, document, window })
                    {
                        if (comObject != null)
                            Marshal.ReleaseComObject(comObject);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            ApplicationLog.WriteError(exc);
        }
        finally
        {
            if (windows != null)
                Marshal.ReleaseComObject(windows);
            if (shell != null)
                Marshal.ReleaseComObject(shell);
        }

        return null;
    }

    /// <summary>
    /// Late-bound call through IDispatch, so member names must match the COM interface exactly.
    /// </summary>
    static object GetProperty(object target, string name, BindingFlags invokeAttr, params object[] args)
    {
        return target.GetType().InvokeMember(name, invokeAttr, null, target, args);
    }
}
