using System.Threading;
using System.Threading.Tasks;

namespace QuareFen.Account.Social
{
    /// <summary>
    /// The platform-specific half of social sign-in.
    /// </summary>
    public interface ISocialSignIn
    {
        /// <summary>
        /// Waits for the provider's authorization code, showing the given completion page text.
        /// </summary>
        Task<SocialAuthorizationResult> ReceiveCodeAsync(SocialProvider provider, CompletionPageText page, CancellationToken cancellationToken);
    }
}
