namespace ManicTime.Client.Plugins.Brave
{
	public static class BraveConstants
	{
		public const string ProcessName = "brave";
		public const string HttpUri = "http://";
	}
}
