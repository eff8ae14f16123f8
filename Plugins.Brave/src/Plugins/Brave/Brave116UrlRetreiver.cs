using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using System;
using UIAComWrapper;

namespace Plugins.Brave
{
	[DocumentRetreiver(CallOrder = 3, DocumentCacheOption = DocumentCacheOption.ByProcess)]
	public class Brave116UrlRetreiver : IDocumentRetreiver
	{
		private readonly ILogger<Brave116UrlRetreiver> logger;
		private readonly Brave116Automation automationRetreiver;

		public Brave116UrlRetreiver(ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger<Brave116UrlRetreiver>();
			automationRetreiver = new Brave116Automation(loggerFactory);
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
					logger.LogError(ex, $"Error while getting document for {nameof(Brave116UrlRetreiver)}");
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

	public class Brave116Automation : IAutomationDocumentRetreiver
	{
		private readonly AutomationPath path;
		private readonly ILogger<Brave116Automation> logger;

		public Brave116Automation(ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger<Brave116Automation>();

			// Brave has two modes:
			//   * Normal
			//   * Kiosk - no toolbar visible
			var nodeRules = new[]
			{
				new AutomationNodeRule(ControlType.Pane),      // 0. Window
				new AutomationNodeRule(ControlType.Pane),      // 1. Client area
				new AutomationNodeRule(ControlType.Pane),      // 2. All panes - ?
				new AutomationNodeRule(ControlType.Pane),      // 3. Top toolbar
				new AutomationNodeRule(ControlType.ToolBar),   // 4. Tab container ?? 
				new AutomationNodeRule(ControlType.Pane),      // 5. ?? Always just 1 .. why is this here?
				new AutomationNodeRule(ControlType.Group),     // 6. Structural group
				new AutomationNodeRule(ControlType.Edit),      // 7. Location bar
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
