// Stand-in: the account server (a sign-in service that can't be had here), one class for its three
// wire interfaces. Plain and in memory: every answer comes from its accounts and the call's input.
// Billing answers unpaid and key redemption always refuses.
using OfficeSuite.MSConnect.Contracts;
using OfficeSuite.MSConnect.Data;
using OfficeSuite.MSConnect.Exceptions;

namespace OfficeSuite.MSConnect
{
    /// <summary>
    /// Accounts by address, each with a password, a name, a verified flag and the providers linked to
    /// it; a fresh token per sign-in.
    /// </summary>
    public class AccountServer : IMSConnect, IPayments, ISubscriptions
    {
        private readonly Dictionary<string, Account> accounts = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Account> tokens = new();
        private readonly Dictionary<string, (string Email, LoginKind Provider)> codes = new();

        /// <summary>
        /// While set, every call fails as an unreachable server does.
        /// </summary>
        public bool IsUnreachable { get; set; }

        /// <summary>The mails sent, one line each.</summary>
        public List<string> SentMails { get; } = new();

        /// <summary>Null when no account has the address.</summary>
        public Account FindAccount(string email)
        {
            lock (this.accounts)
            {
                return this.accounts.GetValueOrDefault(email);
            }
        }

        /// <summary>
        /// Stands for the person following the link in the validation mail.
        /// </summary>
        public void FollowValidationLink(string email)
        {
            lock (this.accounts)
            {
                this.accounts[email].IsVerified = true;
            }
        }

        /// <summary>
        /// Stands for the person choosing the account with this address on a provider's page: issues
        /// a one-time code that SignWithCode or ConnectByCodeWithMetadata redeems.
        /// </summary>
        public string ChooseOnProviderPage(LoginKind provider, string email)
        {
            lock (this.accounts)
            {
                string code = Guid.NewGuid().ToString("N");
                this.codes[code] = (email, provider);
                return code;
            }
        }

        public virtual Task<IdentityInfo> FindIdentityInfo(string email, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () =>
            {
                Account account = this.accounts.GetValueOrDefault(email);
                if (account != null && !account.IsVerified)
                {
                    throw new ServerCodeErrorException(ApiErrorCode.NotVerified);
                }

                return account == null ? null : new IdentityInfo
                {
                    Custom = account.Password != null,
                    Google = account.Providers.Contains(LoginKind.googleLogin),
                    Facebook = account.Providers.Contains(LoginKind.facebookLogin),
                    Verified = account.IsVerified,
                };
            });
        }

        public Task<LoginData> Login(string email, string password, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () =>
            {
                Account account = this.Existing(email);
                if (account.Password == null || account.Password != password)
                {
                    throw new ServerCodeErrorException(ApiErrorCode.WrongPassword);
                }

                if (!account.IsVerified)
                {
                    throw new ServerCodeErrorException(ApiErrorCode.NotVerified);
                }

                return this.SignIn(account);
            });
        }

        public Task<LoginData> Register(string email, string password, CancellationToken cancellationToken)
        {
            return this.RegisterWithName(email, password, null, cancellationToken);
        }

        /// <summary>
        /// Creates an unverified account and signs it in; a taken address is refused.
        /// </summary>
        public Task<LoginData> RegisterWithName(string email, string password, string fullName, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () =>
            {
                if (this.accounts.ContainsKey(email))
                {
                    throw new ServerCodeErrorException(ApiErrorCode.AccountAlreadyExists);
                }

                var account = new Account(email) { Password = password, FullName = fullName };
                this.accounts[email] = account;
                return this.SignIn(account);
            });
        }

        public Task<LoginData> SignWithCode(string code, string redirectUri, LoginKind kind, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () => this.Redeem(code, kind, null));
        }

        public Task<LoginData> ConnectByCodeWithMetadata(string code, ConnectWithCodeMetadata metadata, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () => this.Redeem(code, LoginKind.appleLogin, metadata.AppleUserName));
        }

        /// <summary>
        /// Takes only a live token this server issued to that account.
        /// </summary>
        public Task<LoginData> SignInByToken(string accountId, string token, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () => this.SignIn(this.Holder(accountId, token)));
        }

        public Task ResetPassword(string email, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () => this.Mail("password reset", email));
        }

        public Task ResendValidation(string email, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () => this.Mail("validation", email));
        }

        /// <summary>
        /// A plain well-formedness rule: one '@' with something before it, and a dotted domain.
        /// </summary>
        public virtual Task<ValidateEmailData> ValidateEmail(string appSecret, string email, string source, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () =>
            {
                int at = email.IndexOf('@');
                string domain = email[(at + 1)..];
                bool valid = at > 0
                    && domain.IndexOf('@') < 0
                    && !email.Contains(' ')
                    && domain.IndexOf('.') > 0
                    && !domain.EndsWith('.');
                return new ValidateEmailData { Type = valid ? "valid" : "invalid" };
            });
        }

        /// <summary>
        /// Unpaid: the user and every key asked about answer "no".
        /// </summary>
        public Task<ExtendedFeaturesResult> GetExtendedFeatures(
            string accountId, string token, IEnumerable<string> features, IEnumerable<string> transientFeatures, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () =>
            {
                this.Holder(accountId, token);
                return new ExtendedFeaturesResult
                {
                    UserFeatures = new FeaturesResult { Status = "no" },
                    Keys = transientFeatures.ToDictionary(key => key, _ => new FeaturesResult { Status = "no" }),
                };
            });
        }

        public Task<List<ChannelProductActivation>> GetChannelProducts(string accountId, string token, CancellationToken cancellationToken)
        {
            return this.Answer(cancellationToken, () =>
            {
                this.Holder(accountId, token);
                return new List<ChannelProductActivation>();
            });
        }

        /// <summary>
        /// No key is ever accepted.
        /// </summary>
        public Task<CreateSubscriptionWithKeyResult> CreateSubscriptionWithKeyRequest(
            string accountId, string token, SubscriptionWithKeyRequest request, CancellationToken cancellationToken)
        {
            return this.Answer<CreateSubscriptionWithKeyResult>(cancellationToken, () =>
            {
                this.Holder(accountId, token);
                throw new ServerCodeErrorException(ApiErrorCode.InvalidKey);
            });
        }

        /// <summary>
        /// Every call passes here: cancelled, unreachable, or answered under the lock.
        /// </summary>
        private Task<T> Answer<T>(CancellationToken cancellationToken, Func<T> answer)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (this.IsUnreachable)
            {
                throw new ServerUnavailableException();
            }

            lock (this.accounts)
            {
                return Task.FromResult(answer());
            }
        }

        private Account Existing(string email)
        {
            return this.accounts.GetValueOrDefault(email)
                ?? throw new ServerCodeErrorException(ApiErrorCode.AccountNotFound);
        }

        private Account Holder(string accountId, string token)
        {
            return this.tokens.TryGetValue(token ?? string.Empty, out Account account) && account.Id == accountId
                ? account
                : throw new ServerCodeErrorException(ApiErrorCode.InvalidToken);
        }

        private LoginData SignIn(Account account)
        {
            string token = Guid.NewGuid().ToString("N");
            this.tokens[token] = account;
            return new LoginData
            {
                AccountId = account.Id,
                Token = token,
                Profile = new UserProfile { CurrentAlias = account.Email },
            };
        }

        private bool Mail(string subject, string email)
        {
            this.Existing(email);
            this.SentMails.Add($"{subject} to {email}");
            return true;
        }

        /// <summary>
        /// Spends a provider's code: a new address gets a verified account linked to the provider,
        /// an existing account gets the provider linked.
        /// </summary>
        private LoginData Redeem(string code, LoginKind provider, string fullName)
        {
            if (!this.codes.Remove(code ?? string.Empty, out var grant) || grant.Provider != provider)
            {
                throw new ServerCodeErrorException(ApiErrorCode.InvalidCode);
            }

            if (!this.accounts.TryGetValue(grant.Email, out Account account))
            {
                account = new Account(grant.Email) { FullName = fullName, IsVerified = true };
                this.accounts[grant.Email] = account;
            }

            account.Providers.Add(provider);
            return this.SignIn(account);
        }
    }

    /// <summary>
    /// One account on the server; Password is null for an account made through a provider.
    /// </summary>
    public sealed class Account
    {
        public Account(string email)
        {
            this.Email = email;
        }

        public string Id { get; } = Guid.NewGuid().ToString("N");

        public string Email { get; }

        public string Password { get; init; }

        public string FullName { get; init; }

        public bool IsVerified { get; set; }

        public HashSet<LoginKind> Providers { get; } = new();
    }
}
