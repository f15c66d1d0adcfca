using QuareFen.Account.Login;

namespace QuareFen.Account.Social;

/// <summary>
/// Outcome of authorising a sign-in through a social provider: either the provider granted the
/// flow a code that has to be exchanged for a session, or the flow was answered without one.
/// <para>
/// Declared as a closed hierarchy rather than an interface so callers branch exhaustively and
/// read each alternative's data through its own cast, never a null check.
/// </para>
/// </summary>
public abstract record ProviderAuthorization
{
    /// <summary>
    /// The private constructor keeps the hierarchy closed: only the nested Granted and Refused
    /// records can derive from it, so a switch over those two covers every outcome.
    /// </summary>
    private ProviderAuthorization()
    {
    }

    /// <summary> The provider answered with a code this flow can exchange for a session. </summary>
    public sealed record Granted(SocialProvider Provider, AuthorizationCode Code) : ProviderAuthorization;

    /// <summary> The provider answered without a code, so there is nothing to exchange. </summary>
    public sealed record Refused(SignInResult.Refused Refusal) : ProviderAuthorization;
}
