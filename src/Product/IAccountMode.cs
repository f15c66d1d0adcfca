/*
 * Reports whether the account is, or previously was, on a one-off edition.
 */
namespace QuareFen.Account.Product
{
    public interface IAccountMode
    {
        bool IsOneOff { get; }

        bool IsPreviousOneOff { get; }

        string PreviousOneOffEdition { get; }
    }
}
