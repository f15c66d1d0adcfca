/*
 * Lists the three social providers; unlike AccountIdentityProvider, it has no email entry.
 */
namespace QuareFen.Account.Social
{
    public enum SocialProvider
    {
        Google,
        Facebook,
        Apple,
    }
}
