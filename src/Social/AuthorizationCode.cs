using QuareFen.MSConnect;

namespace QuareFen.Account.Social
{
	/// <summary>
	/// The authorization code for a determinate social network.
	/// </summary>
	public sealed record AuthorizationCode(string Code, string RedirectUri, AppleName? AppleName);
}
