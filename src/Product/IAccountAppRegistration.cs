/*
 * Supplies the app secret SignInService sends with each email-validation request.
 */
namespace QuareFen.Account.Product
{
    public interface IAccountAppRegistration
    {
        string AppSecret { get; }
    }
}
