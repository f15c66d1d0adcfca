/*
 * Lists the ways an account can sign in, including plain email.
 */
namespace QuareFen.Account.Login
{
    public enum AccountIdentityProvider
    {
        Email,
        Google,
        Facebook,
        Apple,
    }
}
