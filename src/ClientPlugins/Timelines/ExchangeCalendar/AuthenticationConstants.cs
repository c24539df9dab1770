using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    //The following string should be a unique guid that identifies CyveTor and send when authenticating via Office365
    public static class AuthenticationConstants
    {
        /// <summary>
        /// Unique identifier of CyveTor application on https://apps.dev.microsoft.com/
        /// </summary>
        public const string ClientId = "YOUR_CLIENT_ID";

        /// <summary>
        /// Redirect URI
        /// </summary>
        public const string ReplyUri = "http://localhost";

        /// <summary>
        /// Graph API scopes necessary for the desktop client
        /// </summary>
        public static string[] GraphScopes = {
            "User.Read",
            "Calendars.Read",
            "Calendars.Read.Shared",
            "Calendars.ReadWrite" };
    }
}
