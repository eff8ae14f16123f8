using Microsoft.Extensions.Logging;
using Plugins.Common;
using System;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
	public class BraveUserProfileAutomation
	{
		private readonly ILogger<BraveUserProfileAutomation> logger;

		public BraveUserProfileAutomation(ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger<BraveUserProfileAutomation>();
		}

		private AutomationPath FindName(string name)
		{
			bool TestProfileToggleMenu(AutomationElement element) => element.Current.IsEnabled &&
				element.Current.Name == name &&
				AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(element, LegacyIAccessiblePattern.Pattern).Current.Description == "" &&
				AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(element, LegacyIAccessiblePattern.Pattern).Current.DefaultAction != "";

			var nodeRules = new[]
			{
				new AutomationNodeRule(ControlType.Pane),      // 0. Window
				new AutomationNodeRule(ControlType.Pane),      // 1. Client area
				new AutomationNodeRule(ControlType.Pane),      // 2. All panes - ?
				new AutomationNodeRule(ControlType.Pane),      // 3. Top toolbar
				new AutomationNodeRule(ControlType.Button, TestProfileToggleMenu),
			};
			return new AutomationPath(nodeRules, logger, true);
		}

		public bool TestRules(IntPtr windowHandle, string user)
		{
			logger.LogDebug("Testing rules...");
			return FindName(user).TestPath(windowHandle);
		}

		public string GetUserProfile(IntPtr windowHandle, string user)
		{
			return FindName(user).GetNameValue(windowHandle);
		}
	}
}
