/*
 * Maps an exception from a login call to a Refused sign in result by its type. A server code error
 * becomes IdentityNotFound for AccountNotFound and Server otherwise, keeping its code as text.
 * Unavailable servers, bad responses and any other exception map to fixed errors with no code.
 */
using OfficeSuite.MSConnect.Data;
using OfficeSuite.MSConnect.Exceptions;

namespace QuareFen.Account.Login
{
    internal static class SignInRefusal
    {
        public static SignInResult.Refused From(System.Exception exception)
        {
            var (error, message, serverCode) = Classify(exception);
            // The refusal never carries a message or a fourth value; only server code errors fill
            // serverCode.
            return new SignInResult.Refused(error, message, serverCode, null);
        }

        public static AccountRefusal Classify(System.Exception exception)
        {
            return exception switch
            {
                ServerCodeErrorException errorException => errorException.Code == ApiErrorCode.AccountNotFound
                    ? new AccountRefusal(SignInError.IdentityNotFound, null, errorException.Code.ToString())
                    : new AccountRefusal(SignInError.Server, null, errorException.Code.ToString()),
                ServerUnavailableException =>
                    new AccountRefusal(SignInError.NoConnection, null, null),
                BadResponseException =>
                    new AccountRefusal(SignInError.BadResponse, null, null),
                _ => new AccountRefusal(SignInError.Failed, null, null),
            };
        }
    }
}
