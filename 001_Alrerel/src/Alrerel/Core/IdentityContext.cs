/*
 * Holds the signed-in account for the whole app and keeps the stored profile in step with it. Set
 * and Clear write both the in-memory user and the settings; UpdateToken changes only the in-memory
 * tokens.
 */
using Alrerel.Interfaces;
using Alrerel.Models;

namespace Alrerel.Core
{
    public class IdentityContext
    {
        public static IdentityContext Instance { get; } = new IdentityContext();

        public AuthModel User { get; private set; }

        /// <summary>
        /// Authenticated means an access token is present and non-empty, not merely that a user
        /// object exists.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrEmpty(User?.AccessToken);

        public string GetToken()
        {
            // Returns an empty string rather than null when signed out.
            return User?.AccessToken ?? "";
        }

        public void Set(AuthModel user, IUserSettings userSettings, ITracker tracker)
        {
            User = user;
            userSettings.SetProfile(user.Profile);
            // Tracking is optional; a null tracker skips the sign-in event.
            tracker?.TrackEvent("Signed in", new System.Collections.Generic.Dictionary<string, string> { { "Environment", user.Profile?.Environment } });
        }

        public void UpdateToken(AuthModel token)
        {
            // Requires a prior Set, since it writes into the existing user object.
            User.AccessToken = token.AccessToken;
            User.RefreshToken = token.RefreshToken;
            User.ExpiresIn = token.ExpiresIn;
        }

        public static void Clear(IUserSettings userSettings)
        {
            Instance.User = null;
            userSettings.SetProfile(null);
            // Clearing the accounts too stops a restart from restoring the session.
            userSettings.Accounts = null;
        }
    }
}
