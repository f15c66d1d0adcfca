using System.Threading;
using System.Threading.Tasks;
using QuareFen.Account.Login;

namespace QuareFen.Account.Social;

/// <summary>
/// Authorizes with a provider, or completes a sign-in the host already authorized.
/// </summary>
public interface ISocialSignInFlow
{
    /// <summary>
    /// Authorization and sign-in are separate steps; only a Granted authorization can be passed to
    /// SignInAsync.
    /// </summary>
    Task<ProviderAuthorization> AuthorizeAsync(SocialProvider provider, CancellationToken cancellationToken);

    Task<SignInResult> SignInAsync(ProviderAuthorization.Granted authorization, string triggeredBy, CancellationToken cancellationToken);
}
