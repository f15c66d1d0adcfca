// Stand-in: the connection service of the outside QuareFen.MSConnect library and the product
// services beside it. Plain and in memory; premium always answers no.
using OfficeSuite.MSConnect.Contracts;
using OfficeSuite.MSConnect.Data;
using QuareFen.MSConnect.Features;
using QuareFen.MSConnect.Services;
using QuareFen.Windows.SingleSign;

namespace QuareFen.MSConnect
{
    /// <summary>
    /// Keeps the app's user: the account handed to HandleLoginData until a sign-out.
    /// </summary>
    public sealed class MSConnectService : IMSConnectService
    {
        private static readonly Login.User SignedOut = new(false, null);

        private readonly IObservableSingleSignStore singleSignStore;

        public MSConnectService(IMSConnect api, IObservableSingleSignStore singleSignStore)
        {
            this.Api = api;
            this.singleSignStore = singleSignStore;
        }

        public Login.User User { get; private set; } = SignedOut;

        public IMSConnect Api { get; }

        public Task HandleLoginData(
            LoginData login,
            ExtendedFeaturesResult features,
            LoginKind kind,
            bool isSingleSign,
            bool isAccountsMerged,
            List<ChannelProductActivation> channelProducts)
        {
            this.User = new Login.User(true, login.AccountId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clears the shared record too, so the sibling apps follow.
        /// </summary>
        public Task TryLogout()
        {
            this.User = SignedOut;
            this.singleSignStore.Clear();
            return Task.CompletedTask;
        }

        public Task TrySingleSignOut()
        {
            this.User = SignedOut;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Holds the activation key the app was started with, if any.
    /// </summary>
    public sealed class ActivationKeyProvider : IActivationKeyProvider
    {
        private readonly string activationKey;

        /// <param name="activationKey">Null when the app was started without one.</param>
        public ActivationKeyProvider(string activationKey)
        {
            this.activationKey = activationKey;
        }

        public bool TryGetActivationKey(out string key)
        {
            key = this.activationKey;
            return key != null;
        }
    }
}

namespace QuareFen.MSConnect.Features
{
    public sealed class ProductRelevantFeatures : IProductRelevantFeatures
    {
        public ProductRelevantFeatures(IEnumerable<string> features, IEnumerable<string> featuresExcludedFromKeyRedemption)
        {
            this.Features = features;
            this.FeaturesExcludedFromKeyRedemption = featuresExcludedFromKeyRedemption;
        }

        public IEnumerable<string> Features { get; }

        public IEnumerable<string> FeaturesExcludedFromKeyRedemption { get; }
    }
}

namespace QuareFen.MSConnect.Services
{
    /// <summary>
    /// Unpaid: no premium is ever reported.
    /// </summary>
    public sealed class PremiumService : IPremiumService
    {
        public bool IsPremium => false;
    }
}
