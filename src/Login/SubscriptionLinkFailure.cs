/*
 * Names the ways linking a subscription to an account can fail.
 */
namespace QuareFen.Account.Login
{
    public enum SubscriptionLinkFailure
    {
        AnotherAccountLinked,
        CurrentAccountLinked,
        LinkFailed,
    }
}
