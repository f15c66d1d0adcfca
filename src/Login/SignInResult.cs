namespace QuareFen.Account.Login
{
    /// <summary>
    /// What a sign-in or registration ended in, as the screen shows it.
    /// <para>
    /// A closed hierarchy, like <see cref="IdentityLookup"/>, so callers branch over the nested
    /// records rather than check flags.
    /// </para>
    /// </summary>
    public abstract record SignInResult
    {
        /// <summary>
        /// Private so that only the nested records can derive from it.
        /// </summary>
        private SignInResult()
        {
        }

        /// <summary>
        /// The sign-in did not happen. ServerCode is set only when the server refused with a code;
        /// Suggestion carries the server's proposed address and ServerOutcome an unknown
        /// validation answer.
        /// </summary>
        public sealed record Refused : SignInResult
        {
            public Refused(
                SignInError error,
                string serverMessage = null,
                string serverCode = null,
                string suggestion = null,
                string serverOutcome = null)
            {
                this.Error = error;
                this.ServerMessage = serverMessage;
                this.ServerCode = serverCode;
                this.Suggestion = suggestion;
                this.ServerOutcome = serverOutcome;
            }

            public SignInError Error { get; }

            public string ServerMessage { get; }

            public string ServerCode { get; }

            public string Suggestion { get; }

            public string ServerOutcome { get; }
        }

        /// <summary>The account exists but its address is not verified yet.</summary>
        public sealed record NotVerified(string Email) : SignInResult;

        /// <summary>Signed in, but the user had an earlier one-off edition and no premium.</summary>
        public sealed record PreviousOneOff(string Edition) : SignInResult;

        /// <summary>Signed in, and a subscription was linked to the account.</summary>
        public sealed record SubscriptionLinked(string Alias, bool IsOneOff, bool IsRestricted) : SignInResult;

        /// <summary>Signed in, but the subscription could not be linked.</summary>
        public sealed record SubscriptionLinkFailed(SubscriptionLinkFailure Failure, string Alias, bool IsRestricted) : SignInResult;

        /// <summary>Signed in; IsRestricted when the device limit holds the features back.</summary>
        public sealed record Completed(bool IsRestricted) : SignInResult;
    }
}
