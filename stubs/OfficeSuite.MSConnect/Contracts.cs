// Stand-in: the account server's wire interfaces, as declared by the outside OfficeSuite.MSConnect
// library. Only the calls the account library makes are declared; AccountServer implements them.
using OfficeSuite.MSConnect.Data;

namespace OfficeSuite.MSConnect.Contracts
{
    /// <summary>
    /// The account server's sign-in calls.
    /// </summary>
    public interface IMSConnect
    {
        /// <summary>Null when no account has the address.</summary>
        Task<IdentityInfo> FindIdentityInfo(string email, CancellationToken cancellationToken);

        Task<LoginData> Login(string email, string password, CancellationToken cancellationToken);

        Task<LoginData> Register(string email, string password, CancellationToken cancellationToken);

        Task<LoginData> RegisterWithName(string email, string password, string fullName, CancellationToken cancellationToken);

        Task<LoginData> SignWithCode(string code, string redirectUri, LoginKind kind, CancellationToken cancellationToken);

        Task<LoginData> ConnectByCodeWithMetadata(string code, ConnectWithCodeMetadata metadata, CancellationToken cancellationToken);

        Task<LoginData> SignInByToken(string accountId, string token, CancellationToken cancellationToken);

        Task ResetPassword(string email, CancellationToken cancellationToken);

        Task ResendValidation(string email, CancellationToken cancellationToken);

        Task<ValidateEmailData> ValidateEmail(string appSecret, string email, string source, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The account server's billing calls.
    /// </summary>
    public interface IPayments
    {
        Task<ExtendedFeaturesResult> GetExtendedFeatures(
            string accountId, string token, IEnumerable<string> features, IEnumerable<string> transientFeatures, CancellationToken cancellationToken);

        Task<List<ChannelProductActivation>> GetChannelProducts(string accountId, string token, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The account server's licence calls.
    /// </summary>
    public interface ISubscriptions
    {
        Task<CreateSubscriptionWithKeyResult> CreateSubscriptionWithKeyRequest(
            string accountId, string token, SubscriptionWithKeyRequest request, CancellationToken cancellationToken);
    }
}
