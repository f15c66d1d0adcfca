/*
 * Turns one sign-in attempt into a handling result asynchronously, which the caller can cancel
 * through the token.
 */
using System.Threading;
using System.Threading.Tasks;
using OfficeSuite.MSConnect.Data;

namespace QuareFen.Account.Login
{
    public interface ILoginDataHandler
    {
        Task<LoginHandlingResult> HandleAsync(SignInAttempt attempt, CancellationToken cancellationToken);
    }
}
