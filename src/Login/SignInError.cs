namespace QuareFen.Account.Login
{
    /// <summary>
    /// Failed is also the fallback for unrecognised server validation outcomes.
    /// </summary>
    public enum SignInError
    {
        Failed,
        NoConnection,
        BadResponse,
        PasswordDoesNotMatch,
        IdentityNotFound,
        EmailAlreadyRegistered,
        EmailInvalid,
        EmailSuggestion,
        EmailNeedsDoubleCheck,

        /// <summary>
        /// The server refused with any other error code.
        /// </summary>
        Server,
    }
}
