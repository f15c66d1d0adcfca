namespace QuareFen.Account.Social;

/// <summary>
/// The result page a browser sign-in ends on.
/// </summary>
public interface ISignInCompletionPage
{
    string Template { get; }
    /// <summary>
    /// Wording depends on which provider the browser sign-in used.
    /// </summary>
    CompletionPageWording WordingFor(SocialProvider provider);
}
