using System.Runtime.CompilerServices;

namespace QuareFen.Account.Login
{
    /// <summary>
    /// The reason an account exists but can not be signed in right now, carrying the
    /// supplied message when there is one.
    /// </summary>
    public sealed record AccountRefusal(
        SignInError Error,
        string ServerMessage,
        string ServerCode);
}
