using System.Threading.Tasks;
using OfficeSuite.MSConnect.Data.SavePayment;

namespace QuareFen.Account.Login;

/// <summary>
/// Links a premium subscription to the account the user is signing in to.
/// </summary>
public interface ISubscriptionLinker
{
    /// <summary>
    /// Ask before calling Link; it decides whether linking applies to this sign-in.
    /// </summary>
    bool ShouldLink();

    /// <summary>Links the subscription to <paramref name="account"/>.</summary>
    Task<SavePaymentResult> Link(string account, string token, string clickedBy);
}
