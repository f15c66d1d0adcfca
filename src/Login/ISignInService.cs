using System.Threading;
using System.Threading.Tasks;

using OfficeSuite.MSConnect.Data;

namespace QuareFen.Account.Login
{
    /// <summary>
    /// Sign-in, registration and the account requests around them. See <see cref="SignInService"/>.
    /// </summary>
    public interface ISignInService
    {
        /// <summary>
        /// A missing identity is a <see cref="IdentityLookup.Found"/>, never an exception.
        /// </summary>
        Task<IdentityLookup> FindIdentityAsync(string email, CancellationToken cancellationToken);

        Task<SignInResult> SignInWithPasswordAsync(string email, string password, string triggeredBy, CancellationToken cancellationToken);

        /// <summary>
        /// Checks the address, then registers; a pre-check refusal comes back as a Refused result,
        /// not an exception.
        /// </summary>
        Task<SignInResult> RegisterAsync(NewAccount account, string triggeredBy, CancellationToken cancellationToken);

        /// <summary>
        /// Null when the request was accepted, otherwise the classified refusal.
        /// </summary>
        Task<AccountRefusal> ResetPasswordAsync(string email, CancellationToken cancellationToken);

        /// <summary>Ask for the verification email to be sent again. <c>null</c> when it was.</summary>
        Task<AccountRefusal> ResendValidationAsync(string email, CancellationToken cancellationToken);

        /// <summary>Forget the signed-in account on this device.</summary>
        Task SignOutAsync();
    }
}
