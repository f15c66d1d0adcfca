namespace QuareFen.Account.Social;

/// <summary>
/// What came back from a provider's authorisation page; everything the page itself is fit to
/// report, and nothing about what happens to it afterwards.
/// </summary>
public abstract record SocialAuthorizationResult
{
    /// <summary>
    /// Private so that only the four nested records can derive from it, which lets a switch over
    /// them be exhaustive without a fallback case.
    /// </summary>
    private SocialAuthorizationResult()
    {
    }

    /// <summary> The provider answered with a code, to be exchanged for a session. </summary>
    public sealed record Received(AuthorizationCode Code) : SocialAuthorizationResult;

    /// <summary> The person refused, or the provider rejected the request. </summary>
    public sealed record Declined(string? Error) : SocialAuthorizationResult;

    /// <summary>
    /// The callback arrived, but without the nonce this attempt issued, so it is not accepted
    /// as this attempt's answer.
    /// </summary>
    public sealed record StateMismatch : SocialAuthorizationResult;

    /// <summary> The callback answered, but carried neither a code nor an error. </summary>
    public sealed record NoCode : SocialAuthorizationResult;
}
