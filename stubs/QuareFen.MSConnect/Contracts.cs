// Stand-in: the connection service's contracts, as declared by the outside QuareFen.MSConnect
// library. Only the members the account library calls are declared.
using OfficeSuite.MSConnect.Contracts;
using OfficeSuite.MSConnect.Data;

namespace QuareFen.MSConnect
{
    /// <summary>
    /// The app's connection to the account server: who is signed in, and the server itself.
    /// </summary>
    public interface IMSConnectService
    {
        Login.User User { get; }

        IMSConnect Api { get; }

        /// <summary>Makes the signed-in account the app's user.</summary>
        Task HandleLoginData(
            LoginData login,
            ExtendedFeaturesResult features,
            LoginKind kind,
            bool isSingleSign,
            bool isAccountsMerged,
            List<ChannelProductActivation> channelProducts);

        /// <summary>Signs out here and in the sibling apps.</summary>
        Task TryLogout();

        /// <summary>Signs this app out only.</summary>
        Task TrySingleSignOut();
    }

    public interface IActivationKeyProvider
    {
        bool TryGetActivationKey(out string key);
    }
}

namespace QuareFen.MSConnect.Login
{
    /// <summary>
    /// The app's user; Account is the signed-in account's id.
    /// </summary>
    public sealed record User(bool IsLogged, string Account);
}

namespace QuareFen.MSConnect.Features
{
    public interface IProductRelevantFeatures
    {
        IEnumerable<string> Features { get; }

        IEnumerable<string> FeaturesExcludedFromKeyRedemption { get; }
    }
}

namespace QuareFen.MSConnect.Services
{
    public interface IPremiumService
    {
        bool IsPremium { get; }
    }
}

namespace QuareFen.MSConnect.SingleSign
{
    /// <summary>
    /// Where a completed sign-in is remembered for the sibling apps.
    /// </summary>
    public interface ISingleSignStore
    {
        void Save(string accountId, string token, LoginKind kind);
    }
}
