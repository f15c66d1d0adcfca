using System.Runtime.CompilerServices;

namespace QuareFen.Account.Login
{
    /// <summary>The result of looking up the sign-in identity of an account.</summary>
    public abstract record IdentityLookup
    {
        /// <summary>
        /// An account exists. <see cref="AccountIdentity"/> lists which sign-in
        /// methods it has registered.
        /// </summary>
        public sealed record Found(AccountIdentity Identity) : IdentityLookup;

        /// <summary>The account exists but cannot be used for sign-in right now.</summary>
        public sealed record Refused(AccountRefusal Refusal) : IdentityLookup;
    }
}
