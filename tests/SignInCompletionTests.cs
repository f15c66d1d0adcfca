/*
 * Signs in with a password against a registered, validated account while a FixedHandler supplies
 * the LoginHandlingResult, so each test picks the handled login and the Mode and checks the
 * SignInResult that comes back. Covers the device limit, a previous one-off edition, each
 * subscription-link status, an accounts merge, and handling that fails or is cancelled.
 */
using OfficeSuite.MSConnect.Data;
using OfficeSuite.MSConnect.Data.SavePayment;
using OfficeSuite.MSConnect.Exceptions;
using QuareFen.Account.Login;

namespace QuareFen.Account.Tests
{
    /// <summary>
    /// A password sign-in through SignInService, with the login handled as each test chooses.
    /// </summary>
    public class SignInCompletionTests
    {
        private const string Email = "ana@example.com";
        private const string Password = "secret-1";

        private readonly ScriptedServer server = new();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from its own server
        /// holding one verified account; Wait is used because a constructor can't await.
        /// </summary>
        public SignInCompletionTests()
        {
            this.server.Register(Email, Password, default).Wait();
            this.server.FollowValidationLink(Email);
        }

        /// <summary>
        /// The statuses traced: ok gives SubscriptionLinked, paymentAlreadyExistsForAnotherUser
        /// gives AnotherAccountLinked, declined gives LinkFailed, and
        /// paymentAlreadyExistsForThisUser gives a plain Completed(false) with no link reported.
        /// </summary>
        public static TheoryData<string, SignInResult> LinkOutcomes => new()
        {
            { "ok", new SignInResult.SubscriptionLinked(Email, false, false) },
            { "paymentAlreadyExistsForAnotherUser", new SignInResult.SubscriptionLinkFailed(SubscriptionLinkFailure.AnotherAccountLinked, Email, false) },
            { "declined", new SignInResult.SubscriptionLinkFailed(SubscriptionLinkFailure.LinkFailed, Email, false) },
            { "paymentAlreadyExistsForThisUser", new SignInResult.Completed(false) },
        };

        [Theory]
        [InlineData("tooManyDevices", null, true)]
        [InlineData("tooManyDevices", "yes", false)]
        [InlineData("no", "tooManyDevices", true)]
        public async Task TheDeviceLimitRestrictsUnlessAFeatureIsGranted(string userStatus, string? keyStatus, bool restricted)
        {
            // The rows traced: a user status of tooManyDevices with no keys restricts; the same
            // with a key status of yes does not; a user status of no with a key at tooManyDevices
            // still restricts.
            var features = new ExtendedFeaturesResult
            {
                UserFeatures = new FeaturesResult { Status = userStatus },
                Keys = keyStatus == null ? null : new() { ["key"] = new FeaturesResult { Status = keyStatus } },
            };

            Assert.Equal(new SignInResult.Completed(restricted), await this.SignInAsync(new(features, null, null)));
        }

        [Fact]
        public async Task APreviousOneOffWithoutPremiumTakesPrecedenceOverTheLink()
        {
            // The payment result saves with status ok, yet with premium answering no and a
            // previous one-off Mode, the edition 2019 is what comes back.
            var linked = new LoginHandlingResult(null, new SavePaymentResult { Status = "ok" }, null);

            Assert.Equal(
                new SignInResult.PreviousOneOff("2019"),
                await this.SignInAsync(linked, new Mode(IsPreviousOneOff: true, PreviousOneOffEdition: "2019")));
        }

        [Theory]
        [MemberData(nameof(LinkOutcomes))]
        public async Task EachSubscriptionLinkOutcomeIsReported(string status, SignInResult expected)
        {
            Assert.Equal(expected, await this.SignInAsync(new(null, new SavePaymentResult { Status = status }, null)));
        }

        [Fact]
        public async Task AnAccountsMergeReplacesAFailedLinkButNotASuccessfulOne()
        {
            // With a one-off Mode, the merge turns the declined link into SubscriptionLinked with
            // its second flag true, while an ok link stays linked with that flag false.
            var merged = new CreateSubscriptionWithKeyResult { AccountsMerged = true };
            var oneOff = new Mode(IsOneOff: true);

            Assert.Equal(
                new SignInResult.SubscriptionLinked(Email, true, false),
                await this.SignInAsync(new(null, new SavePaymentResult { Status = "declined" }, merged), oneOff));
            Assert.Equal(
                new SignInResult.SubscriptionLinked(Email, false, false),
                await this.SignInAsync(new(null, new SavePaymentResult { Status = "ok" }, merged), oneOff));
        }

        [Fact]
        public async Task AFailingHandlingRefusesAndIsTrackedAsAFailedLoginWithoutSaving()
        {
            // The handler throws a server code, so the sign-in is refused with that code, tracked
            // once as failed InvalidToken Email, and no record is written.
            var app = new App(this.server, App.NewRecordPath(), new FixedHandler(() => throw new ServerCodeErrorException(ApiErrorCode.InvalidToken)));

            Assert.Equal(
                new SignInResult.Refused(SignInError.Server, serverCode: "InvalidToken"),
                await app.SignIn.SignInWithPasswordAsync(Email, Password, "test", default));
            Assert.Equal(["failed InvalidToken Email"], app.Analytics.Events);
            Assert.Null(app.Record.Read());
        }

        [Fact]
        public async Task ACancelledHandlingIsNeitherRefusedNorTracked()
        {
            // Cancellation reaches the caller as an exception, and no analytics event is recorded.
            var app = new App(this.server, App.NewRecordPath(), new FixedHandler(() => throw new OperationCanceledException()));

            await Assert.ThrowsAnyAsync<OperationCanceledException>(
                () => app.SignIn.SignInWithPasswordAsync(Email, Password, "test", default));
            Assert.Empty(app.Analytics.Events);
        }

        private async Task<SignInResult> SignInAsync(LoginHandlingResult handled, Mode mode = null)
        {
            // Each call gets its own App and record path over this test's server.
            var app = new App(this.server, App.NewRecordPath(), new FixedHandler(() => handled), mode);
            return await app.SignIn.SignInWithPasswordAsync(Email, Password, "test", default);
        }
    }
}
