// Stand-in: the account server's data types, as declared by the outside OfficeSuite.MSConnect
// library. Only the members the account library and the stand-ins use are declared.
namespace OfficeSuite.MSConnect.Data
{
    /// <summary>
    /// A signed-in account as the server hands it back.
    /// </summary>
    public sealed class LoginData
    {
        public string AccountId { get; set; }

        public string Token { get; set; }

        public UserProfile Profile { get; set; }
    }

    public sealed class UserProfile
    {
        /// <summary>The address the account is currently known by.</summary>
        public string CurrentAlias { get; set; }
    }

    /// <summary>
    /// The channel a sign-in came through.
    /// </summary>
    public enum LoginKind
    {
        Email,
        Connect,
        googleLogin,
        facebookLogin,
        appleLogin,
    }

    /// <summary>
    /// The codes the server refuses a call with.
    /// </summary>
    public enum ApiErrorCode
    {
        NotVerified,
        AccountNotFound,
        WrongPassword,
        AccountAlreadyExists,
        InvalidToken,
        InvalidCode,
        InvalidKey,
    }

    /// <summary>
    /// The sign-in methods an address has registered.
    /// </summary>
    public sealed class IdentityInfo
    {
        public bool Custom { get; set; }

        public bool Google { get; set; }

        public bool Facebook { get; set; }

        public bool Verified { get; set; }
    }

    /// <summary>
    /// The server's opinion of an address: valid, invalid, suggestion or doubleCheckWithUser.
    /// </summary>
    public sealed class ValidateEmailData
    {
        public string Type { get; set; }

        public string Suggestion { get; set; }
    }

    public sealed class ExtendedFeaturesResult
    {
        public FeaturesResult UserFeatures { get; set; }

        /// <summary>One entry per transient feature (activation key) asked about.</summary>
        public Dictionary<string, FeaturesResult> Keys { get; set; }
    }

    /// <summary>
    /// Status is yes, no or tooManyDevices.
    /// </summary>
    public sealed class FeaturesResult
    {
        public string Status { get; set; }
    }

    public sealed class ChannelProductActivation
    {
    }

    public sealed class SubscriptionWithKeyRequest
    {
        public string SubscriptionKey { get; set; }

        public IEnumerable<string> Features { get; set; }
    }

    public sealed class CreateSubscriptionWithKeyResult
    {
        public bool AccountsMerged { get; set; }
    }

    public sealed class ConnectWithCodeMetadata
    {
        public string AppleRedirectUri { get; set; }

        public string AppleUserName { get; set; }
    }
}

namespace OfficeSuite.MSConnect.Data.SavePayment
{
    /// <summary>
    /// The outcome of linking a payment to an account; Status is ok or the reason it was not.
    /// </summary>
    public sealed class SavePaymentResult
    {
        public string Status { get; set; }
    }
}
