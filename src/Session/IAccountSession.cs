using System;
using System.Threading;
using System.Threading.Tasks;

using QuareFen.Account.Login;

namespace QuareFen.Account.Session
{
    /// <summary>
    /// The synchronous surface over the session the wire confirmed.
    /// </summary>
    public interface IAccountSession
    {
        /// <summary>
        /// Raised when IsSignedIn changes.
        /// </summary>
        event EventHandler SignedInChanged;

        /// <summary>
        /// Whether the real connector holds a confirmed session.
        /// </summary>
        bool IsSignedIn { get; }

        string Email { get; }

        /// <summary>
        /// Null when no provider is known, such as when signed out.
        /// </summary>
        AccountIdentityProvider? Provider { get; }

        AccountProfile Profile { get; }

        /// <summary>
        /// StillSignedIn means the sign-out did not take effect.
        /// </summary>
        Task<SignOutResult> SignOutAsync();

        /// <summary>
        /// Re-reads the wire's view of the connector.
        /// </summary>
        Task RefreshAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Signs in with a code exchanged for a session for the given account.
        /// </summary>
        Task SignInWithExchangeCodeAsync(string code, string accountId);
    }
}
