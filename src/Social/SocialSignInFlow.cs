using QuareFen.Account.Analytics;
using QuareFen.Account.Login;
using QuareFen.Core.Contracts.Interfaces;
using OfficeSuite.MSConnect.Contracts;
using OfficeSuite.MSConnect.Data;

namespace QuareFen.Account.Social;

/// <inheritdoc cref="ISocialSignInFlow" />
public sealed class SocialSignInFlow : ISocialSignInFlow
{
    private readonly ISocialSignIn socialSignIn;
    private readonly ISignInCompletionPage completionPage;
    private readonly IReturnToApp returnToApp;
    private readonly IMSConnect wire;
    private readonly SignInCompletion completion;
    private readonly IAccountAnalytics analytics;
    private readonly ILogger logger;

    /// <param name="socialSignIn">Authorises the flow through a social provider.</param>
    /// <param name="completionPage">Supplies the completion page's template and wording.</param>
    /// <param name="returnToApp">Supplies the address the completion page hands control back to.</param>
    /// <param name="wire">Exchanges the provider's code for a session.</param>
    /// <param name="completion">Turns the exchanged session into a signed-in account.</param>
    /// <param name="analytics">Records the login as failed when the exchange itself fails.</param>
    /// <param name="logger">Records what the provider answered.</param>
    public SocialSignInFlow(
        ISocialSignIn socialSignIn,
        ISignInCompletionPage completionPage,
        IReturnToApp returnToApp,
        IMSConnect wire,
        SignInCompletion completion,
        IAccountAnalytics analytics,
        ILogger logger)
    {
        this.socialSignIn = socialSignIn;
        this.completionPage = completionPage;
        this.returnToApp = returnToApp;
        this.wire = wire;
        this.completion = completion;
        this.analytics = analytics;
        this.logger = logger;
    }

    /// <inheritdoc />
    public async Task<ProviderAuthorization> AuthorizeAsync(
        SocialProvider provider, CancellationToken cancellationToken)
    {
        SocialAuthorizationResult authorization;
        try
        {
            authorization = await socialSignIn.ReceiveCodeAsync(
                provider, BuildPage(provider), cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates to the caller rather than being logged and reported as a
            // refused authorisation.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure of the provider page is treated like an answer without a code:
            // logged, then returned as a plain refusal instead of thrown.
            logger.LogError($"Authorization through {provider} failed.", ex);
            return Unauthorised();
        }

        // Declined, StateMismatch and NoCode all end here; only Received yields a code that can be
        // exchanged.
        if (authorization is not SocialAuthorizationResult.Received received)
        {
            LogUnanswered(provider, authorization);
            return Unauthorised();
        }

        return new ProviderAuthorization.Granted(provider, received.Code);
    }

    /// <inheritdoc />
    public async Task<SignInResult> SignInAsync(
        ProviderAuthorization.Granted authorization,
        string triggeredBy,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(authorization);

        SocialProvider provider = authorization.Provider;
        LoginKind kind = ToLoginKind(provider);

        LoginData loginData;
        try
        {
            loginData = await ExchangeAsync(provider, kind, authorization.Code, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown before the general handler, so a cancelled sign-in is
            // neither logged as failed nor tracked in analytics.
            throw;
        }
        catch (Exception ex)
        {
            logger.LogError($"Sign in through {provider} failed.", ex);
            SignInResult.Refused refusal = SignInRefusal.From(ex);
            // The analytics overload carrying the server code is used only when the refusal has
            // one; otherwise the failure is tracked by login kind and trigger alone.
            if (refusal.ServerCode is null)
                analytics.TrackLoginFailed(kind.ToString(), triggeredBy);
            else
                analytics.TrackLoginFailed(refusal.ServerCode, kind.ToString(), triggeredBy);
            return refusal;
        }

        // Reached only after a successful exchange; errors raised while completing are not caught
        // here and go to the caller.
        return await completion.CompleteAsync(loginData, kind, false, triggeredBy, cancellationToken);
    }

    /// <summary> The authorisation ended without a code to exchange. </summary>
    private static ProviderAuthorization.Refused Unauthorised()
    {
        // Every unanswered outcome collapses to the same generic failure, so the reason survives
        // only in the log written by LogUnanswered.
        return new ProviderAuthorization.Refused(
            new SignInResult.Refused(SignInError.Failed, null, null, null));
    }

    /// <summary> Records why the authorisation ended the way it did, in terms the log can act on. </summary>
    private void LogUnanswered(
        SocialProvider provider, SocialAuthorizationResult authorization)
    {
        // Received never reaches this switch, and any other subtype would fall through without a
        // log line.
        switch (authorization)
        {
            case SocialAuthorizationResult.Declined declined:
                logger.LogInfo($"Authorization through {provider} was declined: {declined.Error}.");
                break;

            case SocialAuthorizationResult.StateMismatch:
                logger.LogWarn(
                    $"Authorization through {provider} was answered by a callback that did not "
                    + "carry this attempt's nonce.");
                break;

            case SocialAuthorizationResult.NoCode:
                logger.LogWarn(
                    $"Authorization through {provider} was answered with neither a code nor an error.");
                break;
        }
    }

    /// <summary> Maps a provider to the kind of login those services record. </summary>
    private static LoginKind ToLoginKind(SocialProvider provider)
    {
        // A provider outside these three throws, and in SignInAsync that happens before the try
        // block, so it reaches the caller instead of becoming a refusal.
        return provider switch
        {
            SocialProvider.Google => LoginKind.googleLogin,
            SocialProvider.Facebook => LoginKind.facebookLogin,
            SocialProvider.Apple => LoginKind.appleLogin,
            _ => throw new ArgumentOutOfRangeException(nameof(provider)),
        };
    }

    /// <summary> Exchanges the authorised code for a session, by the route the provider takes. </summary>
    private Task<LoginData> ExchangeAsync(
        SocialProvider provider, LoginKind kind,
        AuthorizationCode code, CancellationToken cancellationToken)
    {
        // Apple codes take the metadata route, which carries the redirect and optional name;
        // Google and Facebook exchange the code and redirect directly, keyed by login kind.
        return provider == SocialProvider.Apple
            ? ExchangeAppleAsync(code, cancellationToken)
            : wire.SignWithCode(code.Code, code.RedirectUri, kind, cancellationToken);
    }

    /// <summary>
    /// Exchanges an Apple code together with the redirect it was issued to and, when Apple
    /// supplied it, the person's name.
    /// </summary>
    private Task<LoginData> ExchangeAppleAsync(AuthorizationCode code, CancellationToken cancellationToken)
    {
        var connectData = new ConnectWithCodeMetadata
        {
            AppleRedirectUri = code.RedirectUri,
        };

        var name = code.AppleName;
        if (name is not null)
        {
            // Missing parts become empty strings, so the space is always kept: a first name of
            // "Ana" with no last name gives "Ana ", and a name with neither part gives a single
            // space.
            connectData.AppleUserName = (name.FirstName ?? string.Empty) + " "
                                        + (name.LastName ?? string.Empty);
        }

        return wire.ConnectByCodeWithMetadata(code.Code, connectData, cancellationToken);
    }

    /// <summary>
    /// Builds the completion page from the provider's wording and the address the page
    /// hands control back to.
    /// </summary>
    private CompletionPageText BuildPage(SocialProvider provider)
    {
        CompletionPageWording wording = completionPage.WordingFor(provider);

        return new CompletionPageText(
            completionPage.Template,
            ProviderName: wording.ProviderName,
            SuccessHeading: wording.SuccessHeading,
            SuccessText: wording.SuccessText,
            ErrorHeading: wording.ErrorHeading,
            ErrorText: wording.ErrorText,
            ButtonText: wording.ButtonText,
            ReturnToAppUri: returnToApp.GetProtocolUri());
    }
}
