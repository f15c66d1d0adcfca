/*
 * Receives login-funnel events for analytics, each tagged with what triggered it; SignInService
 * reports failures through these overloads.
 */
namespace QuareFen.Account.Analytics
{
    public interface IAccountAnalytics
    {
        void TrackLoginDialogDisplayed(string triggeredBy);

        void TrackLoginSuccess(string loginType, string triggeredBy);

        /// <summary>A failure carrying the server's failure code.</summary>
        void TrackLoginFailed(string errorCode, string loginType, string triggeredBy);

        /// <summary>
        /// Used when a refusal carries no server code.
        /// </summary>
        void TrackLoginFailed(string loginType, string triggeredBy);

        void TrackMandatoryLoginStarted(string triggeredBy);

        void TrackMandatoryLoginFinished(string triggeredBy);
    }
}
