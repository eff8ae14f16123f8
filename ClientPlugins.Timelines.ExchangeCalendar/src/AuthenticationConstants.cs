/*
 * Holds the fixed client id, localhost redirect URI and read scopes that Office365Authentication
 * uses for every token request.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class AuthenticationConstants
    {
        public const string ClientId = "<client-id>";

        public const string ReplyUri = "http://localhost";

        public static string[] GraphScopes =
        {
            "Calendars.Read",
            "User.Read",
        };
    }
}
