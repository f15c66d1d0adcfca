using OfficeSuite.MSConnect.Data;

namespace QuareFen.Account.Login
{
    /// <summary>
    /// One sign in: the account the app's server call returned, which channel it
    /// came from, and who is acting.
    /// </summary>
    /// <param name="Login">The account returned by the app's server call.</param>
    /// <param name="Kind">The channel the account came from.</param>
    /// <param name="IsSingleSign">True when restoring a remembered account rather than a fresh login.</param>
    /// <param name="TriggeredBy">Who is acting, the analytics origin.</param>
    public sealed record SignInAttempt(
        LoginData Login,
        LoginKind Kind,
        bool IsSingleSign,
        string TriggeredBy);
}
