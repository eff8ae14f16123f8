using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Brave
{
	/// <summary>
	/// The same checks and outcomes as <see cref="BraveApplicationStatusProvider"/>, for Brave 70 and newer.
	/// </summary>
	[ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.None)]
	public class Brave70ApplicationStatusProvider : BraveApplicationStatusProvider
	{
		public Brave70ApplicationStatusProvider(ILoggerFactory loggerFactory) : base(loggerFactory)
		{
		}

		protected override bool SupportsVersion(int? productMajorPart) => productMajorPart >= 70;
	}
}
