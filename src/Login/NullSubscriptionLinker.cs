/*
 * Supplies a subscription linker that declines every link and yields no link result.
 */
using System.Threading.Tasks;
using OfficeSuite.MSConnect.Data.SavePayment;

namespace QuareFen.Account.Login
{
    /// <summary>
    /// A subscription linker that never applies.
    /// </summary>
    public sealed class NullSubscriptionLinker : ISubscriptionLinker
    {
        public bool ShouldLink()
        {
            return false;
        }

        public Task<SavePaymentResult> Link(string account, string token, string clickedBy)
        {
            // A completed task holding null is returned, not a null task, so awaiting callers get
            // the null "not gathered" result.
            return Task.FromResult<SavePaymentResult>(null);
        }
    }
}
