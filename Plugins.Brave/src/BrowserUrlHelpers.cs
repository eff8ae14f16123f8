using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32;
using ManicTime.Client.Plugins.Brave;
using System;
using System.Text;

internal static class BrowserUrlHelpers
{
	public static bool IsMatchingProcessName(string processName)
	{
		return string.Equals(processName, BraveConstants.ProcessName, StringComparison.OrdinalIgnoreCase);
	}

	public static Uri ParseDocumentUri(string possibleUrl)
	{
		// Skip null case
		if (possibleUrl == null)
			return null;

		Uri url;
		try
		{
			// Comprehensive check Uri validity
			if (Uri.TryCreate(possibleUrl, UriKind.Absolute, out url))
			{
				if (!string.IsNullOrEmpty(url.Host))
					return url;
			}

			// If not valid, because it doesn't have protocol, try again but prefix with http
			if (possibleUrl.Contains(".") || possibleUrl.Contains(":"))
			{
				if (Uri.TryCreate(BraveConstants.HttpUri + possibleUrl, UriKind.Absolute, out url))
				{
					return url;
				}
			}
		}
		catch
		{
			return null;
		}

		return url;
	}

	public static string GetWindowTitle(IntPtr windowHandle)
	{
		// Allocate correct string length first
		int length = WindowsFunctions.GetWindowTextLength(windowHandle);
		var text = new StringBuilder(length + 1);
		if (WindowsFunctions.GetWindowText(windowHandle, text, text.Capacity) == 0)
			return null;
		else
			return text.ToString();
	}
}
