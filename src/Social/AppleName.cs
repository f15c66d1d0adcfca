/*
 * Carries a first and last name, optionally attached to an authorization code.
 */
namespace QuareFen.Account.Social
{
	public sealed record AppleName(string FirstName, string LastName);
}
