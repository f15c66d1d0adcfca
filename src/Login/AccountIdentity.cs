using System.Runtime.CompilerServices;

namespace QuareFen.Account.Login
{
    /// <summary>Describes the registered login credentials for an account.</summary>
    public sealed record AccountIdentity(
        bool HasPassword,
        bool HasGoogle,
        bool HasFacebook,
        bool HasApple,
        bool IsVerified,
        bool IsNotValidatedYet)
    {
        // True when the account has at least one sign-in method registered.
        public bool HasAnyIdentity => HasPassword || HasGoogle || HasFacebook || HasApple;
    }
}
