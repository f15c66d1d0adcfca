/*
 * Tests SocialSignInFlow in its two stages. AuthorizeAsync shows a provider page and turns the
 * page's answer into Granted, Refused or a passed-through cancellation. SignInAsync takes a code
 * and signs in against the scripted server, which stands as the account server and issues the
 * codes. Flow builds each flow from a ProviderPage fake, a CompletionPage with fixed wording, the
 * return URI, and the app's completion and analytics. That makes both the page text and the
 * recorded events predictable. Tests that use codes from the server then check the account, the
 * saved record or the analytics.
 */
using OfficeSuite.MSConnect.Data;
using QuareFen.Account.Login;
using QuareFen.Account.Social;
using QuareFen.Core;

namespace QuareFen.Account.Tests
{
    public class SocialSignInFlowTests
    {
        private const string Email = "ana@example.com";
        private const string ReturnUri = "quarefen://signed-in";

        private readonly ScriptedServer server = new();
        private readonly App app;

        public SocialSignInFlowTests()
        {
            this.app = new App(this.server, App.NewRecordPath());
        }

        /// <summary>
        /// Three results that carry no code, plus null. ProviderPage turns null into a thrown
        /// HttpRequestException, so that case covers a page that fails outright. Each case must
        /// come out as Refused with Failed.
        /// </summary>
        public static TheoryData<SocialAuthorizationResult> Unanswered => new()
        {
            new SocialAuthorizationResult.Declined("access_denied"),
            new SocialAuthorizationResult.StateMismatch(),
            new SocialAuthorizationResult.NoCode(),
            null,
        };

        [Fact]
        public async Task AuthorizeShowsTheProvidersPageAndGrantsItsCode()
        {
            var code = new AuthorizationCode("c0de", "https://example.com/back", null);
            var page = new ProviderPage(() => new SocialAuthorizationResult.Received(code));

            // The expected text joins the template, the provider name taken from the enum's
            // ToString, the five wording strings and ReturnUri. This shows the flow builds the
            // page from the completion page and the return target together.
            Assert.Equal(
                new ProviderAuthorization.Granted(SocialProvider.Facebook, code),
                await this.Flow(page).AuthorizeAsync(SocialProvider.Facebook, default));
            Assert.Equal(
                new CompletionPageText("<p>{0}</p>", "Facebook", "Thanks", "Linked", "Oops", "Failed", "Back", ReturnUri),
                page.Shown);
        }

        [Theory]
        [MemberData(nameof(Unanswered))]
        public async Task AnAuthorizationWithoutACodeOrAFailingPageIsRefused(SocialAuthorizationResult answer)
        {
            // Because answer() runs before Task.FromResult, the null case throws straight out of
            // ReceiveCodeAsync rather than as a faulted task.
            var page = new ProviderPage(() => answer ?? throw new HttpRequestException("closed"));

            Assert.Equal(
                new ProviderAuthorization.Refused(new SignInResult.Refused(SignInError.Failed)),
                await this.Flow(page).AuthorizeAsync(SocialProvider.Google, default));
        }

        [Fact]
        public async Task ACancelledAuthorizationPassesThrough()
        {
            // Unlike the HttpRequestException, a cancellation is not turned into Refused; it must
            // reach the caller.
            var page = new ProviderPage(() => throw new OperationCanceledException());

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => this.Flow(page).AuthorizeAsync(SocialProvider.Apple, default));
        }

        [Fact]
        public async Task AGoogleCodeSignsInToANewAccountLinkedToGoogle()
        {
            // The server issues a code as if the email had been chosen on Google's page, with no
            // account existing yet.
            string code = this.server.ChooseOnProviderPage(LoginKind.googleLogin, Email);

            Assert.Equal(new SignInResult.Completed(false), await this.SignInAsync(SocialProvider.Google, new(code, "https://example.com/back", null)));
            Assert.Equal(
                new IdentityLookup.Found(new AccountIdentity(false, true, false, false, true, false)),
                await this.app.SignIn.FindIdentityAsync(Email, default));
            // The saved record keeps the provider's login kind.
            Assert.Equal(LoginKind.googleLogin, this.app.Record.Read().LoginType);
        }

        [Fact]
        public async Task AnAppleCodeSendsTheNameWithAnEmptyLastName()
        {
            string code = this.server.ChooseOnProviderPage(LoginKind.appleLogin, Email);

            Assert.Equal(
                new SignInResult.Completed(false),
                await this.SignInAsync(SocialProvider.Apple, new(code, "https://example.com/back", new AppleName("Ana", null))));
            // The trailing space shows the full name is the first name, a space, and the missing
            // last name taken as empty.
            Assert.Equal("Ana ", this.server.FindAccount(Email).FullName);
        }

        [Fact]
        public async Task AnUnknownCodeIsRefusedAndTrackedWithItsServerCode()
        {
            // The server's own refusal code is carried into the result and into the single
            // analytics event, along with the login kind.
            Assert.Equal(
                new SignInResult.Refused(SignInError.Server, serverCode: "InvalidCode"),
                await this.SignInAsync(SocialProvider.Google, new("made-up", "https://example.com/back", null)));
            Assert.Equal(["failed InvalidCode googleLogin"], this.app.Analytics.Events);
        }

        private Task<SignInResult> SignInAsync(SocialProvider provider, AuthorizationCode code)
        {
            // The code is handed straight to SignInAsync, together with the provider.
            return this.Flow(new ProviderPage(() => null)).SignInAsync(new(provider, code), "test", default);
        }

        private SocialSignInFlow Flow(ISocialSignIn page)
        {
            return new SocialSignInFlow(
                page, new CompletionPage(), new ReturnToApp(ReturnUri), this.server, this.app.Completion, this.app.Analytics, App.Logger);
        }

        /// <summary>
        /// Fixed template and wording, with the provider's enum name as the first wording string,
        /// so tests can spell out the exact page text.
        /// </summary>
        private sealed class CompletionPage : ISignInCompletionPage
        {
            public string Template => "<p>{0}</p>";

            public CompletionPageWording WordingFor(SocialProvider provider)
            {
                return new CompletionPageWording(provider.ToString(), "Thanks", "Linked", "Oops", "Failed", "Back");
            }
        }

        /// <summary>
        /// The provider's page, answering as the test chooses and keeping the text it was shown.
        /// </summary>
        private sealed class ProviderPage : ISocialSignIn
        {
            private readonly Func<SocialAuthorizationResult> answer;

            public ProviderPage(Func<SocialAuthorizationResult> answer)
            {
                this.answer = answer;
            }

            /// <summary>
            /// Stays null until ReceiveCodeAsync runs.
            /// </summary>
            public CompletionPageText Shown { get; private set; }

            public Task<SocialAuthorizationResult> ReceiveCodeAsync(SocialProvider provider, CompletionPageText page, CancellationToken cancellationToken)
            {
                // The page is stored before the answer is asked for, so Shown is set even when the
                // answer throws.
                this.Shown = page;
                return Task.FromResult(this.answer());
            }
        }
    }
}
