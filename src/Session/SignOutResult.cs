/*
 * Tells whether a sign-out took effect; IAccountSession.SignOutAsync returns it.
 */
namespace QuareFen.Account.Session
{
    public enum SignOutResult
    {
        SignedOut,
        StillSignedIn,
    }
}
