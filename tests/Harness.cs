/*
 * Wires one app the way the account library's caller wires it, and supplies the doubles the
 * sign-in tests drive. App builds a SingleSignFile record, an MSConnectService over the given
 * server, a login handler, a SignInCompletion and a SignInService, each from pieces built before
 * it. Analytics turns login outcomes into strings that tests compare in order. ScriptedServer
 * forces the identity lookup or e-mail validation to fail or to give a fixed answer, and
 * FixedHandler replaces login handling with one chosen answer.
 */
using OfficeSuite.MSConnect;
using OfficeSuite.MSConnect.Data;
using QuareFen.Account.Analytics;
using QuareFen.Account.Login;
using QuareFen.Account.Product;
using QuareFen.Core;
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.MSConnect;
using QuareFen.MSConnect.Features;
using QuareFen.MSConnect.Services;
using QuareFen.Windows.SingleSign;

namespace QuareFen.Account.Tests
{
    /// <summary>
    /// One app, wired as the library's caller wires it, over an account server and a record file
    /// that sibling apps may share.
    /// </summary>
    internal sealed class App
    {
        public static readonly ILogger Logger = new ConsoleLogger();

        /// <summary>
        /// A null handler means the real LoginDataHandler over this server and connection, and a
        /// null mode means a Mode with every flag off. Two Apps given one recordPath share a
        /// record, as sibling apps do.
        /// </summary>
        public App(AccountServer server, string recordPath, ILoginDataHandler handler = null, IAccountMode mode = null)
        {
            this.Record = new SingleSignFile(recordPath);
            this.Connection = new MSConnectService(server, this.Record);
            // The default product has the single feature edit, with none excluded from key
            // redemption, and no activation key, so TryGetActivationKey answers false.
            this.Handler = handler ?? new LoginDataHandler(
                new NullSubscriptionLinker(),
                server,
                this.Connection,
                new ProductRelevantFeatures(["edit"], []),
                new ActivationKeyProvider(null),
                Logger);
            this.Completion = new SignInCompletion(
                this.Handler, this.Record, mode ?? new Mode(), new PremiumService(), this.Analytics, Logger);
            this.SignIn = new SignInService(server, this.Connection, this.Completion, new Registration(), this.Analytics, Logger);
        }

        public SingleSignFile Record { get; }

        public MSConnectService Connection { get; }

        public ILoginDataHandler Handler { get; }

        public SignInCompletion Completion { get; }

        public SignInService SignIn { get; }

        /// <summary>
        /// Initialised before the constructor body runs, so the completion and the sign-in service
        /// built there receive this same instance.
        /// </summary>
        public Analytics Analytics { get; } = new();

        public static string NewRecordPath()
        {
            // Each call makes a new directory, which SingleSignFile creates, so two apps share a
            // record only when a test passes them one path.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "single-sign.json");
        }
    }

    /// <summary>
    /// The login events, one line each.
    /// </summary>
    internal sealed class Analytics : IAccountAnalytics
    {
        public List<string> Events { get; } = new();

        public void TrackLoginDialogDisplayed(string triggeredBy)
        {
        }

        /// <summary>
        /// Dialog and mandatory-login events record nothing, so Events holds only outcomes, for
        /// example success Email.
        /// </summary>
        public void TrackLoginSuccess(string loginType, string triggeredBy)
        {
            this.Events.Add($"success {loginType}");
        }

        public void TrackLoginFailed(string errorCode, string loginType, string triggeredBy)
        {
            this.Events.Add($"failed {errorCode} {loginType}");
        }

        /// <summary>
        /// Without an error code the line is just failed and the kind, for example failed Email, as
        /// against failed WrongPassword Email.
        /// </summary>
        public void TrackLoginFailed(string loginType, string triggeredBy)
        {
            this.Events.Add($"failed {loginType}");
        }

        public void TrackMandatoryLoginStarted(string triggeredBy)
        {
        }

        public void TrackMandatoryLoginFinished(string triggeredBy)
        {
        }
    }

    internal sealed record Mode(bool IsOneOff = false, bool IsPreviousOneOff = false, string PreviousOneOffEdition = null)
        : IAccountMode;

    internal sealed class Registration : IAccountAppRegistration
    {
        public string AppSecret => "test-secret";
    }

    /// <summary>
    /// The account server, with the lookup or the validation failing or answering as a test sets.
    /// </summary>
    internal sealed class ScriptedServer : AccountServer
    {
        public Exception LookupFailure { get; set; }

        public Exception ValidationFailure { get; set; }

        public ValidateEmailData Validation { get; set; }

        /// <summary>
        /// A set failure comes back as a faulted task rather than a throw, so it surfaces where the
        /// caller awaits.
        /// </summary>
        public override Task<IdentityInfo> FindIdentityInfo(string email, CancellationToken cancellationToken)
        {
            return this.LookupFailure != null
                ? Task.FromException<IdentityInfo>(this.LookupFailure)
                : base.FindIdentityInfo(email, cancellationToken);
        }

        public override Task<ValidateEmailData> ValidateEmail(string appSecret, string email, string source, CancellationToken cancellationToken)
        {
            // ValidationFailure is checked first, so it wins over a set Validation; with neither
            // set, the base server answers.
            if (this.ValidationFailure != null)
            {
                return Task.FromException<ValidateEmailData>(this.ValidationFailure);
            }

            return this.Validation != null
                ? Task.FromResult(this.Validation)
                : base.ValidateEmail(appSecret, email, source, cancellationToken);
        }
    }

    /// <summary>
    /// Handles every login with the given answer, or its exception.
    /// </summary>
    internal sealed class FixedHandler : ILoginDataHandler
    {
        private readonly Func<LoginHandlingResult> answer;

        public FixedHandler(Func<LoginHandlingResult> answer)
        {
            this.answer = answer;
        }

        /// <summary>
        /// The answer runs on each call, so an answer that throws makes HandleAsync itself throw
        /// before any task exists.
        /// </summary>
        public Task<LoginHandlingResult> HandleAsync(SignInAttempt attempt, CancellationToken cancellationToken)
        {
            return Task.FromResult(this.answer());
        }
    }
}
