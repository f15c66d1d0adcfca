/*
 * Supplies the account library's app-side ports with fixed, in-process answers: analytics that
 * print to the console, a subscription mode with no one-off edition, a constant app secret,
 * per-provider completion-page wording, a provider page and an in-memory startup journal.
 * ProviderPage is the only one with real flow. It maps the provider to a LoginKind and builds an
 * Apple name only for Apple. It then asks the AccountServer for a one-time code and returns that
 * code with the page's return address.
 */
using OfficeSuite.MSConnect;
using OfficeSuite.MSConnect.Data;
using QuareFen.Account.Analytics;
using QuareFen.Account.Product;
using QuareFen.Account.Social;
using QuareFen.Account.Startup;

namespace QuareFen.Account.Example
{
    /// <summary>
    /// Prints each login event as a line.
    /// </summary>
    internal sealed class PrintedAnalytics : IAccountAnalytics
    {
        public void TrackLoginDialogDisplayed(string triggeredBy) => Print($"login dialog shown by {triggeredBy}");

        public void TrackLoginSuccess(string loginType, string triggeredBy) => Print($"login succeeded: {loginType}");

        public void TrackLoginFailed(string errorCode, string loginType, string triggeredBy) => Print($"login failed: {loginType}, {errorCode}");

        /// <summary>
        /// The overload without an error code prints only the login type; neither failure overload
        /// prints triggeredBy.
        /// </summary>
        public void TrackLoginFailed(string loginType, string triggeredBy) => Print($"login failed: {loginType}");

        public void TrackMandatoryLoginStarted(string triggeredBy) => Print($"mandatory login started by {triggeredBy}");

        public void TrackMandatoryLoginFinished(string triggeredBy) => Print($"mandatory login finished by {triggeredBy}");

        /// <summary>
        /// The leading indent sets analytics lines apart from the results Program prints.
        /// </summary>
        private static void Print(string line) => Console.WriteLine($"   analytics: {line}");
    }

    /// <summary>
    /// A subscription app with no one-off edition, now or before.
    /// </summary>
    internal sealed class SubscriptionMode : IAccountMode
    {
        public bool IsOneOff => false;

        public bool IsPreviousOneOff => false;

        /// <summary>
        /// Null fits IsPreviousOneOff being false: there is no earlier edition to name.
        /// </summary>
        public string PreviousOneOffEdition => null;
    }

    internal sealed class AppRegistration : IAccountAppRegistration
    {
        /// <summary>
        /// AccountServer.ValidateEmail takes an app secret but does not check it, so any value is
        /// accepted there.
        /// </summary>
        public string AppSecret => "example-app";
    }

    internal sealed class CompletionPage : ISignInCompletionPage
    {
        public string Template => "<html><body>{0}</body></html>";

        public CompletionPageWording WordingFor(SocialProvider provider)
        {
            // Every provider gets the same wording with its enum name filled in; Google, for
            // example, gives "Your Google account is now linked. You can return to the app."
            return new CompletionPageWording(
                provider.ToString(),
                "Thank you!",
                $"Your {provider} account is now linked. You can return to the app.",
                "Oh snap!",
                $"Signing in with {provider} did not work.",
                "Return to the app");
        }
    }

    /// <summary>
    /// The provider's page, where the person picks the account with the given address and name.
    /// </summary>
    internal sealed class ProviderPage : ISocialSignIn
    {
        private readonly AccountServer server;
        /// <summary>
        /// Every code this page issues is for this one address, whichever provider is chosen.
        /// </summary>
        private readonly string email;
        private readonly string fullName;

        public ProviderPage(AccountServer server, string email, string fullName)
        {
            this.server = server;
            this.email = email;
            this.fullName = fullName;
        }

        public Task<SocialAuthorizationResult> ReceiveCodeAsync(SocialProvider provider, CompletionPageText page, CancellationToken cancellationToken)
        {
            // Any provider other than Google or Facebook, Apple included, maps to appleLogin. The
            // kind matters because AccountServer.Redeem refuses a code issued for a different
            // provider.
            LoginKind kind = provider switch
            {
                SocialProvider.Google => LoginKind.googleLogin,
                SocialProvider.Facebook => LoginKind.facebookLogin,
                _ => LoginKind.appleLogin,
            };
            // Splits at the first space only: "Ada Mary King" gives ["Ada", "Mary King"], while
            // "Ada" gives ["Ada"], so ElementAtOrDefault(1) yields null.
            string[] name = this.fullName.Split(' ', 2);
            AppleName appleName = provider == SocialProvider.Apple ? new AppleName(name[0], name.ElementAtOrDefault(1)) : null;

            // Each call issues a fresh code, and the server removes a code when it is redeemed, so
            // every code works once.
            string code = this.server.ChooseOnProviderPage(kind, this.email);
            // The task is already complete and always a Received result; the cancellation token is
            // never consulted.
            return Task.FromResult<SocialAuthorizationResult>(
                new SocialAuthorizationResult.Received(new AuthorizationCode(code, page.ReturnToAppUri, appleName)));
        }
    }

    /// <summary>
    /// Remembers the startup login's displays for this run only.
    /// </summary>
    internal sealed class StartupJournal : IStartupLoginJournal
    {
        public int DisplayCount { get; private set; }

        /// <summary>
        /// A new journal reads as zero displays at the earliest possible time, that is, never
        /// shown; later times are in UTC.
        /// </summary>
        public DateTime LastDisplayed { get; private set; } = DateTime.MinValue;

        public void MarkAsDisplayed()
        {
            this.DisplayCount++;
            this.LastDisplayed = DateTime.UtcNow;
        }
    }
}
