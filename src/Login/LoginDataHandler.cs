/*
 * On sign-in, this code links a pending payment subscription and redeems a stored activation key
 * if one is present. It then fetches the account's extended features and channel product
 * activations and passes them to the connect service. HandleAsync runs these steps strictly in
 * order: link, redeem, feature lookup, activation lookup, then HandleLoginData. Linking and
 * redemption failures are logged and become null results, so sign-in goes on without them. The
 * feature and activation lookups are not guarded here, so their exceptions reach the caller. The
 * single wire client is cast to IPayments or ISubscriptions for each call.
 */
using OfficeSuite.MSConnect.Contracts;
using OfficeSuite.MSConnect.Data;
using OfficeSuite.MSConnect.Data.SavePayment;
using OfficeSuite.MSConnect.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MSConnect = QuareFen.MSConnect;
using QuareFen.MSConnect.Features;
using QuareFen.Core.Contracts.Interfaces;

namespace QuareFen.Account.Login
{
    public sealed class LoginDataHandler : ILoginDataHandler
    {
        private readonly ISubscriptionLinker subscriptionLinker;
        private readonly IMSConnect wire;
        private readonly MSConnect.IMSConnectService msConnectService;
        private readonly MSConnect.IActivationKeyProvider activationKeys;
        private readonly IEnumerable<string> productFeatures;
        /// <summary>
        /// Subtracted from productFeatures to form the feature list sent with a key redemption.
        /// </summary>
        private readonly IEnumerable<string> featuresExcludedFromKeyRedemption;
        private readonly ILogger logger;

        public LoginDataHandler(
            ISubscriptionLinker subscriptionLinker,
            IMSConnect wire,
            MSConnect.IMSConnectService msConnectService,
            IProductRelevantFeatures productFeatures,
            MSConnect.IActivationKeyProvider activationKeys,
            ILogger logger)
        {
            this.subscriptionLinker = subscriptionLinker;
            this.wire = wire;
            this.msConnectService = msConnectService;
            this.productFeatures = productFeatures.Features;
            this.featuresExcludedFromKeyRedemption = productFeatures.FeaturesExcludedFromKeyRedemption;

            this.activationKeys = activationKeys;
            this.logger = logger;
        }

        public async Task<LoginHandlingResult> HandleAsync(SignInAttempt attempt, CancellationToken cancellationToken)
        {
            LoginData login = attempt.Login;

            SavePaymentResult? subscriptionLink = await TryLinkSubscriptionAsync(login, attempt.TriggeredBy);

            // Grants the user a license with the activation key on sign-in, when one is present.
            CreateSubscriptionWithKeyResult? savedKey = null;
            // This stays empty unless a key is found. In that case the key itself becomes the only
            // transient feature for the lookup, so key "K" gives ["K"].
            string[] transientFeatures = [];
            if (activationKeys.TryGetActivationKey(out string? activationKey))
            {
                // Redemption finishes before GetExtendedFeatures is called, and a null result here
                // means it threw and was logged.
                savedKey = await TryRedeemActivationKeyAsync(login, activationKey, cancellationToken);
                transientFeatures = [activationKey];
            }

            ExtendedFeaturesResult result = await ((IPayments)wire).GetExtendedFeatures(
                login.AccountId, login.Token, productFeatures, transientFeatures, cancellationToken);

            List<ChannelProductActivation> linkedActivations = await ((IPayments)wire).GetChannelProducts(
                login.AccountId, login.Token, cancellationToken);

            await msConnectService.HandleLoginData(
                login,
                result,
                attempt.Kind,
                attempt.IsSingleSign,
                subscriptionLink?.Status == "ok" || savedKey.IsAccountsMerged(),
                linkedActivations);

            // Both optional outcomes are null when their step was skipped or failed, which the
            // caller must handle.
            return new LoginHandlingResult(result, subscriptionLink, savedKey);
        }

        /// <summary>Returns the payment-link outcome, or <see langword="null"/> when not needed or failed.</summary>
        private async Task<SavePaymentResult?> TryLinkSubscriptionAsync(LoginData login, string triggeredBy)
        {
            // A false ShouldLink skips the remote call and returns the same null a failure would.
            if (!subscriptionLinker.ShouldLink())
            {
                return null;
            }

            try
            {
                return await subscriptionLinker.Link(login.AccountId, login.Token, triggeredBy);
            }
            catch (Exception ex)
            {
                // Every exception is caught and logged, so a failed link never stops sign-in.
                logger.LogError("Subscription failed!", ex);

                return null;
            }
        }

        private async Task<CreateSubscriptionWithKeyResult?> TryRedeemActivationKeyAsync(
            LoginData login, string activationKey, CancellationToken cancellationToken)
        {
            try
            {
                // Every entitled feature except those excluded from key redemption may link to the key.
                string[] features = [.. productFeatures.Except(featuresExcludedFromKeyRedemption)];
                var request = new SubscriptionWithKeyRequest { SubscriptionKey = activationKey, Features = features};
                return await ((ISubscriptions)wire).CreateSubscriptionWithKeyRequest(login.AccountId, login.Token,
                    request,
                    cancellationToken);
            }
            catch (Exception ex)
            {
                // This also catches cancellation raised through the token, which therefore yields
                // null instead of aborting sign-in.
                logger.LogError("Activation key association failed.", ex);

                return null;
            }
        }
    }
}
