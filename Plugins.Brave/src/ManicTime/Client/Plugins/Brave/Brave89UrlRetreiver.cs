using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using System;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
	[DocumentRetreiver(CallOrder = 3, DocumentCacheOption = DocumentCacheOption.ByProcess)]
	public class Brave89UrlRetreiver : IDocumentRetreiver
	{
		private Brave89Automation automationRetreiver;
		private readonly ILogger<Brave89UrlRetreiver> logger;

		public Brave89UrlRetreiver(ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger<Brave89UrlRetreiver>();
			automationRetreiver = new Brave89Automation(loggerFactory);
		}

		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			if (SupportApplication(application.ProcessName, application.ProductMajorPart, application.WindowTitle))
			{
				try
				{
					return automationRetreiver.GetDocumentFromProcess(application.WindowHandle);
				}
				catch (Exception ex)
				{
					logger.LogError(ex, $"Error while getting document for {nameof(Brave89UrlRetreiver)}");
				}
			}
			return null;
		}

		private static bool SupportApplication(string processName, int? productMajorPart, string title)
		{
			return BrowserUrlHelpers.IsMatchingProcessName(processName)
				&& productMajorPart >= 89;
		}
	}


	public class Brave89Automation : IAutomationDocumentRetreiver
	{
		private readonly AutomationPath path;
		private ILogger<Brave89Automation> logger;

		public Brave89Automation(ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger<Brave89Automation>();

			// Brave has two modes:
			//   * Normal
			//   * Kiosk - no toolbar visible
			var nodeRules = new[]
			{
				new AutomationNodeRule(ControlType.Pane),      // 0. Window
				new AutomationNodeRule(ControlType.Pane),      // 1. Client area
				new AutomationNodeRule(ControlType.Pane),      // 2. All panes
				new AutomationNodeRule(ControlType.Pane),      // 3. Top toolbar
				new AutomationNodeRule(ControlType.Pane),      // 4. Toolbar pane
				new AutomationNodeRule(ControlType.Group),     // 5. Structural group
				new AutomationNodeRule(ControlType.Edit),      // 6. Location bar
			};
			path = new AutomationPath(nodeRules, logger, true);
		}

		public bool TestRules(IntPtr windowHandle)
		{
			logger.LogDebug("Testing rules...");
			return path.TestPath(windowHandle);
		}

		public DocumentInfo GetDocumentFromProcess(IntPtr windowHandle)
		{
			var url = BrowserUrlHelpers.ParseDocumentUri(path.GetTextValue(windowHandle));
			if (url != null)
			{
				return new DocumentInfo()
				{
					DocumentGroupName = url.Host,
					DocumentName = url.ToString(),
					DocumentType = "annotations/web-site"
				};
			}
			else
				return null;
		}
	}
}
