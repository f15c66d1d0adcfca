/*
 * Finishes an already resolved sign in or registration in a fixed order: the login data handler
 * processes the account, the remembered account is saved, then the handler's results become a
 * SignInResult. A handler failure other than cancellation stops before saving and becomes a
 * Refused result, while cancellation propagates to the caller. For sign in, a previous one-off
 * account without premium short-circuits to PreviousOneOff. Otherwise the subscription link and
 * key activation results pick the outcome, flagged when a device limit restricts the features.
 * Registration skips both the one-off check and the device check.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuareFen.Account.Analytics;
using QuareFen.Account.Product;
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.MSConnect.Services;
using QuareFen.MSConnect.SingleSign;
using OfficeSuite.MSConnect.Data;
using OfficeSuite.MSConnect.Data.SavePayment;
using OfficeSuite.MSConnect.Extensions;

namespace QuareFen.Account.Login
{
    /// <summary>
    /// Finishes a sign in the app's server call already resolved: handles the
    /// returned account, saves the remembered account, weighs the previous
    /// one-off, and handles a subscription link the account carries. No UI.
    /// </summary>
    public sealed class SignInCompletion
    {
        private readonly ILoginDataHandler loginDataHandler;
        private readonly ISingleSignStore singleSignStore;
        private readonly IAccountMode accountMode;
        private readonly IPremiumService premium;
        private readonly IAccountAnalytics analytics;
        private readonly ILogger logger;

        /// <summary>
        /// Stores the collaborators as given, with no null checks.
        /// </summary>
        public SignInCompletion(
            ILoginDataHandler loginDataHandler,
            ISingleSignStore singleSignStore,
            IAccountMode accountMode,
            IPremiumService premium,
            IAccountAnalytics analytics,
            ILogger logger)
        {
            this.loginDataHandler = loginDataHandler;
            this.singleSignStore = singleSignStore;
            this.accountMode = accountMode;
            this.premium = premium;
            this.analytics = analytics;
            this.logger = logger;
        }

        /// <summary>
        /// A handler failure is classified into a Refused result, tracked as a failed login (with a
        /// server code when one exists) and logged; on success the outcome is decided before the
        /// login success is tracked.
        /// </summary>
        public async Task<SignInResult> CompleteAsync(
            LoginData login,
            LoginKind kind,
            bool isSingleSign,
            string triggeredBy,
            CancellationToken cancellationToken)
        {
            LoginHandlingResult handled;
            try
            {
                handled = await loginDataHandler.HandleAsync(new SignInAttempt(login, kind, isSingleSign, triggeredBy), cancellationToken);
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation is rethrown ahead of the general catch so it is neither tracked as
                // a failed login nor turned into a refusal.
                throw;
            }
            catch (System.Exception exception)
            {
                SignInResult.Refused refusal = SignInRefusal.From(exception);
                TrackFailure(refusal.ServerCode, kind, triggeredBy);
                logger.LogError("Sign in failed.", exception);
                return refusal;
            }

            // The remembered account is saved before deciding, so it is stored even when the
            // result is PreviousOneOff or restricted.
            SaveSingleSign(login, kind);
            SignInResult result = Decide(login, handled);
            // Success is tracked for every outcome Decide returns, PreviousOneOff included.
            analytics.TrackLoginSuccess(kind.ToString(), triggeredBy);
            return result;
        }

        /// <summary>
        /// Finishes a create account call the app already made: the returned account
        /// is handled, the remembered account is saved, and the account's
        /// subscription link outcome is reported.
        /// </summary>
        public async Task<SignInResult> CompleteRegistrationAsync(
            LoginData login,
            string triggeredBy,
            CancellationToken cancellationToken)
        {
            LoginHandlingResult handled;
            try
            {
                // A registration is handled as a fresh Connect login, never as a remembered
                // account restore.
                handled = await loginDataHandler.HandleAsync(
                    new SignInAttempt(login, LoginKind.Connect, false, triggeredBy),
                    cancellationToken);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception exception)
            {
                // Unlike sign in, no failed-login analytics are tracked for a registration
                // failure.
                logger.LogError("Sign up failed.", exception);
                return SignInRefusal.From(exception);
            }

            SaveSingleSign(login, LoginKind.Connect);
            // Registration always reports an unrestricted result and never offers the previous
            // one-off path.
            return DecideSubscriptionLink(login, handled, isRestricted: false);
        }

        /// <summary>
        /// True when neither the user's features nor the first key's features are
        /// granted and one of them reports too many devices.
        /// </summary>
        private static bool IsRestrictedByDeviceLimit(ExtendedFeaturesResult features)
        {
            // Missing features, keys or key values are replaced by a new FeaturesResult, so the
            // status comparisons below never dereference null.
            FeaturesResult userFeatures = features?.UserFeatures ?? new FeaturesResult();
            // Only the first entry of Keys is consulted, so the collection's enumeration order
            // decides which key counts.
            FeaturesResult entryFeatures = features?.Keys?.Count > 0
                ? features.Keys.First().Value ?? new FeaturesResult()
                : new FeaturesResult();

            // For example, a user status of tooManyDevices with a first key status of no gives
            // true; if either status is yes, the result is false even when the other reports
            // tooManyDevices.
            return userFeatures.Status != "yes"
                && entryFeatures.Status != "yes"
                && (userFeatures.Status == "tooManyDevices" || entryFeatures.Status == "tooManyDevices");
        }

        private SignInResult Decide(LoginData login, LoginHandlingResult handled)
        {
            // A previous one-off account without premium takes precedence over any subscription
            // link outcome; a null edition becomes an empty string.
            if (accountMode.IsPreviousOneOff && !premium.IsPremium)
            {
                return new SignInResult.PreviousOneOff(accountMode.PreviousOneOffEdition ?? string.Empty);
            }

            return DecideSubscriptionLink(login, handled, IsRestrictedByDeviceLimit(handled.Features));
        }

        private SignInResult DecideSubscriptionLink(LoginData login, LoginHandlingResult handled, bool isRestricted)
        {
            // The alias is null when the profile is missing, and it is passed on as is.
            var alias = login.Profile?.CurrentAlias;

            SignInResult subscriptionOutcome = null;
            bool linked = false;

            SavePaymentResult subscriptionLink = handled.SubscriptionLink;
            // A null link result, or a payment already owned by this user, produces no link
            // outcome, leaving the key activation check or Completed to decide.
            if (subscriptionLink != null && subscriptionLink.Status != "paymentAlreadyExistsForThisUser")
            {
                if (subscriptionLink.Status == "ok")
                {
                    subscriptionOutcome = new SignInResult.SubscriptionLinked(alias, false, isRestricted);
                    // Setting linked keeps a merged key activation below from replacing a
                    // successful link.
                    linked = true;
                }
                else
                {
                    // Only a payment owned by another user is reported as linked to another account;
                    // every other status is a plain failure.
                    SubscriptionLinkFailure failure = subscriptionLink.Status == "paymentAlreadyExistsForAnotherUser"
                        ? SubscriptionLinkFailure.AnotherAccountLinked
                        : SubscriptionLinkFailure.LinkFailed;
                    subscriptionOutcome = new SignInResult.SubscriptionLinkFailed(failure, alias, isRestricted);
                }
            }

            // A merged-accounts key activation replaces a failed link outcome, reporting it as
            // linked and taking the one-off flag from the account mode.
            if (!linked && handled.KeyActivation.IsAccountsMerged())
            {
                subscriptionOutcome = new SignInResult.SubscriptionLinked(alias, accountMode.IsOneOff, isRestricted);
            }

            // With neither a link nor a merge outcome, the sign in simply completes, carrying the
            // restriction flag.
            return subscriptionOutcome ?? new SignInResult.Completed(isRestricted);
        }

        private void SaveSingleSign(LoginData login, LoginKind kind)
        {
            try
            {
                // Every exception here is logged as a warning and swallowed, so saving the
                // remembered account never fails the sign in.
                singleSignStore.Save(login.AccountId, login.Token, kind);
            }
            catch (System.Exception exception)
            {
                logger.LogWarn("Single sign failed.", exception);
            }
        }

        private void TrackFailure(string serverCode, LoginKind kind, string triggeredBy)
        {
            // Only server code errors from SignInRefusal carry a code; others, such as a lost
            // connection, use the overload without one.
            if (serverCode == null)
            {
                analytics.TrackLoginFailed(kind.ToString(), triggeredBy);
            }
            else
            {
                analytics.TrackLoginFailed(serverCode, kind.ToString(), triggeredBy);
            }
        }
    }
}
