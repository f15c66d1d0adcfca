// Stand-in: the errors and extensions of the outside OfficeSuite.MSConnect library, as the account
// library catches and calls them.
using OfficeSuite.MSConnect.Data;

namespace OfficeSuite.MSConnect.Exceptions
{
    /// <summary>
    /// The server answered with an error code.
    /// </summary>
    public class ServerCodeErrorException : Exception
    {
        public ServerCodeErrorException(ApiErrorCode code)
            : base($"The server refused the call: {code}.")
        {
            this.Code = code;
        }

        public ApiErrorCode Code { get; }
    }

    /// <summary>
    /// The server could not be reached.
    /// </summary>
    public class ServerUnavailableException : Exception
    {
        public ServerUnavailableException()
            : base("The server could not be reached.")
        {
        }
    }

    /// <summary>
    /// The server answered with something that could not be read.
    /// </summary>
    public class BadResponseException : Exception
    {
    }
}

namespace OfficeSuite.MSConnect.Extensions
{
    public static class CreateSubscriptionWithKeyResultExtensions
    {
        /// <summary>False for a null result.</summary>
        public static bool IsAccountsMerged(this CreateSubscriptionWithKeyResult result)
        {
            return result?.AccountsMerged == true;
        }
    }
}
