/*
 * Holds the details for creating an account, including whether email validation is skipped.
 */
namespace QuareFen.Account.Login
{
    public sealed record NewAccount(string Email, string Password, string FullName, bool SkipEmailValidation);
}
