using System;
using System.Threading;
using System.Threading.Tasks;

using QuareFen.Account.Analytics;
using QuareFen.Account.Product;
using QuareFen.MSConnect;
using OfficeSuite.MSConnect.Contracts;
using OfficeSuite.MSConnect.Data;
using OfficeSuite.MSConnect.Exceptions;
using QuareFen.Core.Contracts.Interfaces;

namespace QuareFen.Account.Login
{
    /// <summary>
    /// Turns the user's keystrokes into a <see cref="SignInResult"/>.
    ///
    /// The wire is asked first and every failure after it is logged and turned into a refusal.
    /// The one thing that must never be quietly absorbed here is cancellation:
    /// <see cref="OperationCanceledException"/> passes through, so a superseded sign-in cancels
    /// rather than refusing.
    /// </summary>
    public sealed class SignInService : ISignInService
    {
        /// <summary>
        /// What the server is told the address was checked from.
        /// </summary>
        private const string EmailValidationSource = "Checkout";

        private readonly OfficeSuite.MSConnect.Contracts.IMSConnect wire;
        private readonly QuareFen.MSConnect.IMSConnectService msConnectService;
        private readonly SignInCompletion completion;
        private readonly IAccountAppRegistration appRegistration;
        private readonly IAccountAnalytics analytics;
        private readonly ILogger logger;

        public SignInService(
            OfficeSuite.MSConnect.Contracts.IMSConnect wire,
            QuareFen.MSConnect.IMSConnectService msConnectService,
            SignInCompletion completion,
            IAccountAppRegistration appRegistration,
            IAccountAnalytics analytics,
            ILogger logger)
        {
            this.wire = wire;
            this.msConnectService = msConnectService;
            this.completion = completion;
            this.appRegistration = appRegistration;
            this.analytics = analytics;
            this.logger = logger;
        }

        public async Task<IdentityLookup> FindIdentityAsync(string email, CancellationToken cancellationToken)
        {
            try
            {
                OfficeSuite.MSConnect.Data.IdentityInfo identity = await wire.FindIdentityInfo(email, cancellationToken);
                if (identity == null)
                    return new IdentityLookup.Found(new AccountIdentity(false, false, false, false, false, false));

                return new IdentityLookup.Found(new AccountIdentity(
                    HasPassword: identity.Custom,
                    HasGoogle: identity.Google,
                    HasFacebook: identity.Facebook,
                    HasApple: false, // the wire does not report Apple
                    IsVerified: identity.Verified,
                    IsNotValidatedYet: false));
            }
            catch (ServerCodeErrorException exception) when (exception.Code == OfficeSuite.MSConnect.Data.ApiErrorCode.NotVerified)
            {
                // An unverified account is an expected answer, not a failure - it is found, and not validated yet.
                return new IdentityLookup.Found(new AccountIdentity(false, false, false, false, false, true));
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                logger.LogError("Identity lookup failed.", exception);
                return new IdentityLookup.Refused(SignInRefusal.Classify(exception));
            }
        }

        /// <summary>
        /// Answers NotVerified for an unverified account rather than a refusal, and logs the server
        /// code to analytics as a login failure first.
        /// </summary>
        public async Task<SignInResult> SignInWithPasswordAsync(string email, string password, string triggeredBy, CancellationToken cancellationToken)
        {
            // Assigned only inside the try; every catch either returns or rethrows, so completion
            // runs only with a payload the wire returned.
            LoginData wirePayload;
            try
            {
                wirePayload = await wire.Login(email, password, cancellationToken);
            }
            catch (ServerCodeErrorException exception) when (exception.Code == ApiErrorCode.NotVerified)
            {
                analytics.TrackLoginFailed(exception.Code.ToString(), LoginKind.Email.ToString(), triggeredBy);
                return new SignInResult.NotVerified(email);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                logger.LogError("Sign in failed.", exception);
                return TrackAndRefuse(exception, LoginKind.Email, triggeredBy);
            }

            // Only a successful wire login reaches completion, which gets isSingleSign false so it
            // is treated as a fresh sign-in, not a restored account.
            return await completion.CompleteAsync(wirePayload, LoginKind.Email, isSingleSign: false, triggeredBy, cancellationToken);
        }

        /// <summary>
        /// Runs the pre-checks first, so a taken or rejected address never reaches the wire's
        /// register call.
        /// </summary>
        public async Task<SignInResult> RegisterAsync(NewAccount account, string triggeredBy, CancellationToken cancellationToken)
        {
            SignInResult refused = await FindRegistrationRefusalAsync(account, cancellationToken);
            if (refused != null)
                return refused;

            LoginData wirePayload;
            try
            {
                // A blank or whitespace-only name registers without one instead of sending an
                // empty name.
                wirePayload = string.IsNullOrWhiteSpace(account.FullName)
                    ? await wire.Register(account.Email, account.Password, cancellationToken)
                    : await wire.RegisterWithName(account.Email, account.Password, account.FullName, cancellationToken);
            }
            catch (ServerCodeErrorException exception) when (exception.Code == ApiErrorCode.NotVerified)
            {
                // The account exists and the sign-in that follows will not verify it yet - send the
                // user to the verification wall instead of telling them they are signed in.
                return new SignInResult.NotVerified(account.Email);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                logger.LogError("Sign up failed.", exception);
                // Unlike password sign-in, a failed registration is refused without an analytics
                // event.
                return SignInRefusal.From(exception);
            }

            // Registration has its own completion path rather than CompleteAsync.
            return await completion.CompleteRegistrationAsync(wirePayload, triggeredBy, cancellationToken);
        }

        /// <summary>
        /// A null result means the request was accepted; anything else is the refusal to show.
        /// </summary>
        public async Task<AccountRefusal> ResetPasswordAsync(string email, CancellationToken cancellationToken)
        {
            try
            {
                await wire.ResetPassword(email, cancellationToken);
                // Null signals success to the caller, matching the ResendValidationAsync contract.
                return null;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                logger.LogError("Password reset request failed.", exception);
                return SignInRefusal.Classify(exception);
            }
        }

        public async Task<AccountRefusal> ResendValidationAsync(string email, CancellationToken cancellationToken)
        {
            try
            {
                await wire.ResendValidation(email, cancellationToken);
                return null;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                logger.LogError("Verification email resend failed.", exception);
                return SignInRefusal.Classify(exception);
            }
        }

        /// <summary>
        /// Not wrapped in a try, so whatever TryLogout throws reaches the caller.
        /// </summary>
        public Task SignOutAsync()
        {
            return msConnectService.TryLogout();
        }

        /// <summary>
        /// The two quick questions that can refuse a registration: is the address taken, and is it
        /// worth sending a verification email to. Either wire being unreachable waves the registration
        /// through - both questions are checks, and refusing because a check could not be asked is the
        /// wrong answer for a sign-up.
        /// </summary>
        private async Task<SignInResult> FindRegistrationRefusalAsync(NewAccount account, CancellationToken cancellationToken)
        {
            // The taken-address check runs before validation, so an address that is both taken and
            // invalid reports EmailAlreadyRegistered.
            if (await IsAlreadyRegisteredAsync(account.Email, cancellationToken))
                return new SignInResult.Refused(SignInError.EmailAlreadyRegistered);

            // When the caller skips validation, only the taken-address check can refuse.
            if (account.SkipEmailValidation)
                return null;

            return await FindEmailValidationRefusalAsync(account.Email, cancellationToken);
        }

        /// <summary>
        /// Someone else already has this address.
        /// </summary>
        private async Task<bool> IsAlreadyRegisteredAsync(string email, CancellationToken cancellationToken)
        {
            OfficeSuite.MSConnect.Data.IdentityInfo identity;
            try
            {
                identity = await wire.FindIdentityInfo(email, cancellationToken);
            }
            catch (Exception exception) when (!(exception is OperationCanceledException))
            {
                // Deliberately unlogged: an unreachable lookup lets the registration through, and
                // the register call itself will refuse a duplicate.
                return false;
            }

            // Any known way in, or a verified flag, counts as taken; a null identity means free.
            return identity != null && (identity.Custom || identity.Facebook || identity.Google || identity.Verified);
        }

        /// <summary>
        /// The server's own validation of the address.
        /// </summary>
        private async Task<SignInResult> FindEmailValidationRefusalAsync(string email, CancellationToken cancellationToken)
        {
            OfficeSuite.MSConnect.Data.ValidateEmailData validation;
            try
            {
                validation = await wire.ValidateEmail(appRegistration.AppSecret, email, EmailValidationSource, cancellationToken);
            }
            catch (Exception exception) when (!(exception is OperationCanceledException))
            {
                logger.LogError("Email validation failed.", exception);
                // Null means no refusal, so a failed validation call lets the registration go
                // ahead.
                return null;
            }

            if (validation == null)
            {
                logger.LogError("Email validation answered nothing.");
                // An empty answer is treated like an unreachable server: logged, then waved
                // through.
                return null;
            }

            switch (validation.Type)
            {
                case "valid":
                    return null;

                case "invalid":
                    return new SignInResult.Refused(SignInError.EmailInvalid);

                // Carries the server's proposed address so the screen can offer it to the user.
                case "suggestion":
                    return new SignInResult.Refused(SignInError.EmailSuggestion, suggestion: validation.Suggestion);

                case "doubleCheckWithUser":
                    return new SignInResult.Refused(SignInError.EmailNeedsDoubleCheck);

                // An unknown type refuses with the raw value attached, so a new server outcome is
                // visible rather than silently accepted.
                default:
                    return new SignInResult.Refused(SignInError.Failed, serverOutcome: validation.Type);
            }
        }

        /// <summary>
        /// Records WHICH wire sign-in refused - the server code when the server is what refused, or the
        /// built-in reason when it was this device - and answers the refusal the screen shows.
        /// </summary>
        private SignInResult TrackAndRefuse(Exception exception, LoginKind kind, string triggeredBy)
        {
            var refusal = SignInRefusal.From(exception);

            // A null ServerCode means the refusal came from this device, so the overload without
            // an error code is used.
            if (refusal.ServerCode != null)
                analytics.TrackLoginFailed(refusal.ServerCode, kind.ToString(), triggeredBy);
            else
                analytics.TrackLoginFailed(kind.ToString(), triggeredBy);

            return refusal;
        }
    }
}
