using OfficeSuite.MSConnect.Data;
using OfficeSuite.MSConnect.Data.SavePayment;

namespace QuareFen.Account.Login
{
    /// <summary>
    /// Everything an account login server call hands back that a launcher may want,
    /// each member absent (<c>null</c>) when the call did not produce that result.
    /// </summary>
    /// <param name="Features">The extended features result, null when not gathered.</param>
    /// <param name="SubscriptionLink">The save-payment/link outcome, null when not gathered.</param>
    /// <param name="KeyActivation">The create subscription with key outcome, null when not gathered.</param>
    public sealed record LoginHandlingResult(
        ExtendedFeaturesResult Features,
        SavePaymentResult SubscriptionLink,
        CreateSubscriptionWithKeyResult KeyActivation);
}
