// Stand-in: the shared single sign-on record's contracts, as declared by the outside
// QuareFen.Windows.SingleSign library.
using OfficeSuite.MSConnect.Data;

namespace QuareFen.Windows.SingleSign
{
    /// <summary>
    /// The single sign-on record the sibling apps share.
    /// </summary>
    public interface IObservableSingleSignStore
    {
        /// <summary>Raised when the record changes, from any process.</summary>
        event EventHandler Changed;

        /// <summary>Null when there is no record.</summary>
        SingleSignInfo Read();

        void UpdateToken(string token, string accountId, LoginKind kind);

        void Clear();
    }

    public sealed record SingleSignInfo(string AccountId, string Token, LoginKind LoginType);
}
