/*
 * Drives SignInService end to end over a ScriptedServer and one App with the real login handler:
 * identity lookup, password sign-in, registration, password reset, validation resend, sign-out and
 * cancellation. Tests check the returned result along with what the server stored or mailed, the
 * connection's user, the shared record file and the analytics lines. VerifiedAccountAsync gives
 * the account a completed validation, while tests that only call Register leave it unvalidated.
 */
using OfficeSuite.MSConnect.Data;
using OfficeSuite.MSConnect.Exceptions;
using QuareFen.Account.Login;
using QuareFen.MSConnect.Login;

namespace QuareFen.Account.Tests
{
    public class SignInServiceTests
    {
        private const string Email = "ana@example.com";
        private const string Password = "secret-1";

        private readonly ScriptedServer server = new();
        private readonly App app;

        /// <summary>
        /// Each test instance gets a fresh record path, so a record saved by one test never shows
        /// up in another.
        /// </summary>
        public SignInServiceTests()
        {
            this.app = new App(this.server, App.NewRecordPath());
        }

        /// <summary>
        /// The classification traced: AccountNotFound becomes IdentityNotFound and keeps its code,
        /// any other server code becomes Server with its code, an unreachable server gives
        /// NoConnection, a bad response gives BadResponse, and any other exception gives Failed
        /// with no code.
        /// </summary>
        public static TheoryData<Exception, AccountRefusal> Failures => new()
        {
            { new ServerCodeErrorException(ApiErrorCode.AccountNotFound), new AccountRefusal(SignInError.IdentityNotFound, null, "AccountNotFound") },
            { new ServerCodeErrorException(ApiErrorCode.InvalidToken), new AccountRefusal(SignInError.Server, null, "InvalidToken") },
            { new ServerUnavailableException(), new AccountRefusal(SignInError.NoConnection, null, null) },
            { new BadResponseException(), new AccountRefusal(SignInError.BadResponse, null, null) },
            { new InvalidOperationException(), new AccountRefusal(SignInError.Failed, null, null) },
        };

        [Fact]
        public async Task FindIdentityReportsTheAccountsSignInMethods()
        {
            await this.VerifiedAccountAsync();

            Assert.Equal(
                new IdentityLookup.Found(new AccountIdentity(true, false, false, false, true, false)),
                await this.app.SignIn.FindIdentityAsync(Email, default));
        }

        [Fact]
        public async Task FindIdentityAnswersNoAccountAndNotValidatedYet()
        {
            // No account gives all six flags false, and a registered account still awaiting
            // validation differs only in the last flag; the lookup answers Found in both cases,
            // not a refusal.
            Assert.Equal(
                new IdentityLookup.Found(new AccountIdentity(false, false, false, false, false, false)),
                await this.app.SignIn.FindIdentityAsync(Email, default));

            await this.server.Register(Email, Password, default);
            Assert.Equal(
                new IdentityLookup.Found(new AccountIdentity(false, false, false, false, false, true)),
                await this.app.SignIn.FindIdentityAsync(Email, default));
        }

        [Theory]
        [MemberData(nameof(Failures))]
        public async Task FindIdentityRefusesWithTheClassifiedFailure(Exception failure, AccountRefusal expected)
        {
            // Every lookup on this server now fails with the given exception.
            this.server.LookupFailure = failure;

            Assert.Equal(new IdentityLookup.Refused(expected), await this.app.SignIn.FindIdentityAsync(Email, default));
        }

        [Fact]
        public async Task PasswordSignInMakesTheAccountTheUserAndSavesTheRecord()
        {
            await this.VerifiedAccountAsync();

            // The sign-in completes unrestricted, makes the account the connection's user and
            // saves a record of kind Email.
            SignInResult result = await this.app.SignIn.SignInWithPasswordAsync(Email, Password, "test", default);

            Assert.Equal(new SignInResult.Completed(false), result);
            string accountId = this.server.FindAccount(Email).Id;
            Assert.Equal(new User(true, accountId), this.app.Connection.User);
            var record = this.app.Record.Read();
            Assert.Equal((accountId, LoginKind.Email), (record.AccountId, record.LoginType));
            // The saved token is one the server issued and still takes.
            await this.server.SignInByToken(accountId, record.Token, default);
            Assert.Equal(["success Email"], this.app.Analytics.Events);
        }

        [Fact]
        public async Task PasswordSignInRefusalsAreTrackedWithTheServerCodeWhenThereIsOne()
        {
            await this.server.Register(Email, Password, default);
            // An account not yet validated is answered with NotVerified rather than Refused, yet
            // it is still tracked as a failed login.
            Assert.Equal(new SignInResult.NotVerified(Email), await this.app.SignIn.SignInWithPasswordAsync(Email, Password, "test", default));

            Assert.Equal(
                new SignInResult.Refused(SignInError.Server, serverCode: "WrongPassword"),
                await this.app.SignIn.SignInWithPasswordAsync(Email, "wrong", "test", default));

            // An unreachable server gives no server code, so its analytics line is failed Email,
            // while the two earlier lines carry NotVerified and WrongPassword.
            this.server.IsUnreachable = true;
            Assert.Equal(
                new SignInResult.Refused(SignInError.NoConnection),
                await this.app.SignIn.SignInWithPasswordAsync(Email, Password, "test", default));

            Assert.Equal(["failed NotVerified Email", "failed WrongPassword Email", "failed Email"], this.app.Analytics.Events);
            Assert.False(this.app.Connection.User.IsLogged);
        }

        [Fact]
        public async Task RegisterCreatesTheNamedAccountAndSignsItIn()
        {
            // Registering creates an unverified account with the given name, signs it in at once
            // and saves a record of kind Connect, unlike the Email kind that a password sign-in
            // saves.
            SignInResult result = await this.app.SignIn.RegisterAsync(new NewAccount(Email, Password, "Ana Lee", false), "test", default);

            Assert.Equal(new SignInResult.Completed(false), result);
            var account = this.server.FindAccount(Email);
            Assert.Equal(("Ana Lee", false), (account.FullName, account.IsVerified));
            Assert.Equal(new User(true, account.Id), this.app.Connection.User);
            Assert.Equal(LoginKind.Connect, this.app.Record.Read().LoginType);
        }

        [Fact]
        public async Task RegisterRefusesATakenAddress()
        {
            await this.server.Register(Email, Password, default);
            // Unverified, the lookup can't tell, so the server's own register call refuses.
            Assert.Equal(
                new SignInResult.Refused(SignInError.Server, serverCode: "AccountAlreadyExists"),
                await this.app.SignIn.RegisterAsync(new NewAccount(Email, Password, null, false), "test", default));

            // Once the account is validated, the address is refused as EmailAlreadyRegistered,
            // with no server code, rather than by the server's register call.
            this.server.FollowValidationLink(Email);
            Assert.Equal(
                new SignInResult.Refused(SignInError.EmailAlreadyRegistered),
                await this.app.SignIn.RegisterAsync(new NewAccount(Email, Password, null, false), "test", default));
        }

        [Theory]
        [InlineData("invalid", null, SignInError.EmailInvalid, null)]
        [InlineData("suggestion", "ana@gmail.com", SignInError.EmailSuggestion, null)]
        [InlineData("doubleCheckWithUser", null, SignInError.EmailNeedsDoubleCheck, null)]
        [InlineData("unheardOf", null, SignInError.Failed, "unheardOf")]
        public async Task RegisterRefusesWhatTheServerValidationRejects(string type, string? suggestion, SignInError error, string? outcome)
        {
            // The fixed validation answer applies to any address. An unrecognised type such as
            // unheardOf becomes Failed with the type as serverOutcome, a suggestion is passed
            // through, and in every row no account is created.
            this.server.Validation = new ValidateEmailData { Type = type, Suggestion = suggestion };

            Assert.Equal(
                new SignInResult.Refused(error, suggestion: suggestion, serverOutcome: outcome),
                await this.app.SignIn.RegisterAsync(new NewAccount(Email, Password, null, false), "test", default));
            Assert.Null(this.server.FindAccount(Email));
        }

        [Fact]
        public async Task RegisterSkippingValidationRegistersAnAddressTheServerWouldReject()
        {
            // An address with no dot in its domain is rejected by the server's own validation as
            // EmailInvalid; the same NewAccount with its fourth argument set to true completes.
            const string undotted = "ana@localhost";
            Assert.Equal(
                new SignInResult.Refused(SignInError.EmailInvalid),
                await this.app.SignIn.RegisterAsync(new NewAccount(undotted, Password, null, false), "test", default));

            Assert.Equal(
                new SignInResult.Completed(false),
                await this.app.SignIn.RegisterAsync(new NewAccount(undotted, Password, null, true), "test", default));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task RegisterGoesThroughWhenACheckCantBeAsked(bool lookupFails)
        {
            // Either check failing because the server is unreachable doesn't block registration;
            // the call still completes.
            if (lookupFails)
            {
                this.server.LookupFailure = new ServerUnavailableException();
            }
            else
            {
                this.server.ValidationFailure = new ServerUnavailableException();
            }

            Assert.Equal(
                new SignInResult.Completed(false),
                await this.app.SignIn.RegisterAsync(new NewAccount(Email, Password, "Ana", false), "test", default));
        }

        [Fact]
        public async Task RegisterWithABlankNameRegistersWithoutOne()
        {
            // A name made only of spaces is stored as no name at all.
            await this.app.SignIn.RegisterAsync(new NewAccount(Email, Password, "  ", false), "test", default);

            Assert.Null(this.server.FindAccount(Email).FullName);
        }

        [Fact]
        public async Task ResetPasswordSendsTheMailOrRefusesAnUnknownAddress()
        {
            await this.VerifiedAccountAsync();

            // A null answer means the mail went out, and SentMails shows exactly one reset mail;
            // an address with no account is refused as IdentityNotFound with code AccountNotFound.
            Assert.Null(await this.app.SignIn.ResetPasswordAsync(Email, default));
            Assert.Equal([$"password reset to {Email}"], this.server.SentMails);
            Assert.Equal(
                new AccountRefusal(SignInError.IdentityNotFound, null, "AccountNotFound"),
                await this.app.SignIn.ResetPasswordAsync("bo@example.com", default));
        }

        [Fact]
        public async Task ResendValidationSendsTheMailAgain()
        {
            await this.server.Register(Email, Password, default);

            // For an unvalidated account the validation mail is sent again, and null again means
            // success.
            Assert.Null(await this.app.SignIn.ResendValidationAsync(Email, default));
            Assert.Equal([$"validation to {Email}"], this.server.SentMails);
        }

        [Fact]
        public async Task SignOutSignsTheUserOutAndClearsTheRecord()
        {
            await this.VerifiedAccountAsync();
            await this.app.SignIn.SignInWithPasswordAsync(Email, Password, "test", default);

            // Sign-out clears both the connection's user and the shared record file.
            await this.app.SignIn.SignOutAsync();

            Assert.False(this.app.Connection.User.IsLogged);
            Assert.Null(this.app.Record.Read());
        }

        [Fact]
        public async Task CancellationPassesThroughEveryCall()
        {
            await this.VerifiedAccountAsync();
            // The token is cancelled from the start: each call must throw a cancellation
            // exception, and none may record a login event.
            var cancelled = new CancellationToken(true);

            foreach (Func<Task> call in this.Calls(cancelled))
            {
                await Assert.ThrowsAnyAsync<OperationCanceledException>(call);
            }

            Assert.Empty(this.app.Analytics.Events);
        }

        /// <summary>
        /// Each item is a new delegate, made only when the loop asks for it; the register call uses
        /// an address with no account, unlike the others.
        /// </summary>
        private IEnumerable<Func<Task>> Calls(CancellationToken cancelled)
        {
            yield return () => this.app.SignIn.FindIdentityAsync(Email, cancelled);
            yield return () => this.app.SignIn.SignInWithPasswordAsync(Email, Password, "test", cancelled);
            yield return () => this.app.SignIn.RegisterAsync(new NewAccount("bo@example.com", Password, null, false), "test", cancelled);
            yield return () => this.app.SignIn.ResetPasswordAsync(Email, cancelled);
            yield return () => this.app.SignIn.ResendValidationAsync(Email, cancelled);
        }

        private async Task VerifiedAccountAsync()
        {
            // Register alone leaves the account unvalidated; following the validation link
            // verifies it.
            await this.server.Register(Email, Password, default);
            this.server.FollowValidationLink(Email);
        }
    }
}
