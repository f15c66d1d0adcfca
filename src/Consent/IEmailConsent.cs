/*
 * Runs the email-consent step as a single asynchronous operation the caller can cancel.
 */
using System.Threading;
using System.Threading.Tasks;

namespace QuareFen.Account.Consent
{
    public interface IEmailConsent
    {
        Task ExecuteAsync(CancellationToken cancellationToken);
    }
}
