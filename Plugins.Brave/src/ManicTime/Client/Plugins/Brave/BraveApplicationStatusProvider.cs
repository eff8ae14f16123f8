using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Common.Win32;
using Microsoft.Extensions.Logging;
using System;
using System.Text;
using System.Text.RegularExpressions;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
	[ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.None)]
	public class BraveApplicationStatusProvider : IApplicationStatusProvider
	{
		private readonly BraveUserProfileAutomation usernameAutomation;
		private readonly ILogger<BraveApplicationStatusProvider> logger;

		public BraveApplicationStatusProvider(ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger<BraveApplicationStatusProvider>();
			usernameAutomation = new BraveUserProfileAutomation(loggerFactory);
		}

		private bool IsMaximized(IntPtr windowHandle)
		{
			// Get AutomationElement for window handle
			var element = AutomationElement.FromHandle(windowHandle);
			if (element == null || string.IsNullOrEmpty(element.Current.Name))
				return false;

			try
			{
				return CheckIfMaximized(windowHandle, element.Current.Name);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Error while checking product edition");
				return false;
			}
		}

		public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
		{
			if (!BrowserUrlHelpers.IsMatchingProcessName(process.ProcessName) ||
				!SupportsVersion(process.ProductMajorPart))
			{
				return null;
			}
			return IsMaximized(windowHandle) ? ApplicationStatus.Maximized : ApplicationStatus.Normal;
		}

		protected virtual bool SupportsVersion(int? productMajorPart) => !(productMajorPart >= 48);

		// Copied from old Brave plugin to preserve detection for maximized app
		private bool CheckIfMaximized(IntPtr windowHandle, string title)
		{
			var windowText = GetWindowText(windowHandle);
			// The most reliable check to see if Brave guest mode is on is to see if there is a text that ends with " - Brave"
			if (!title.StartsWith(windowText, System.StringComparison.OrdinalIgnoreCase))
				return title.EndsWith(BraveConstants.ProcessName, System.StringComparison.OrdinalIgnoreCase);

			// Try to extract the username from title and check if that's a supported guest mode
			var patternMatch = Regex.Match(title.Substring(windowText.Length).Trim(), @" \-[^\-]+\- ");
			if (patternMatch.Success)
			{
				var possibleUser = patternMatch.Groups[0].ToString().Trim().TrimStart('-').TrimEnd('-');
				return CheckIfExtendedMaximized(windowHandle, possibleUser);
			}

			return false;
		}

		private bool CheckIfExtendedMaximized(IntPtr windowHandle, string possibleUser)
		{
			if (usernameAutomation.TestRules(windowHandle, possibleUser))
			{
				return usernameAutomation.GetUserProfile(windowHandle, possibleUser) == null;
			}
			return true;
		}

		private static string GetWindowText(IntPtr windowHandle)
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
}
