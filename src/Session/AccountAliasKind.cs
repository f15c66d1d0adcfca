/*
 * Distinguishes whether an account alias is an email or a phone number.
 */
namespace QuareFen.Account.Session
{
    public enum AccountAliasKind
    {
        Email,
        PhoneNumber,
    }
}
