using System.Threading;
using System.Threading.Tasks;

using QuareFen.Account.Login;
using OfficeSuite.MSConnect.Data;

namespace QuareFen.Account.Session
{
    /// <summary>
    /// Where one account's picture is kept between sessions.
    /// </summary>
    public interface IAccountPictureStore
    {
        /// <summary>
        /// Looks up the stored picture entry for one account id.
        /// </summary>
        AccountPictureEntry Find(string accountId);
        void Save(AccountPictureEntry entry);
    }

    public interface IAccountPicture
    {
        /// <summary>
        /// Returns the picture bytes for the current account.
        /// </summary>
        Task<byte[]> GetAsync(CancellationToken cancellationToken);
    }

    /// <summary>Sends a chosen image to the server as the account's picture.</summary>
    public interface IAccountPictureUpload
    {
        /// <summary>
        /// Null on success, otherwise the refusal to show.
        /// </summary>
        Task<AccountRefusal> UploadAsync(byte[] jpeg, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Reacts to the server logging this device out.
    /// </summary>
    public interface IServerLogoutNotice
    {
        /// <summary>
        /// Shows the server error code that ended the session.
        /// </summary>
        Task ShowServerErrorAsync(ApiErrorCode code, CancellationToken cancellationToken);
        /// <summary>
        /// Asks the user to sign in again after the logout.
        /// </summary>
        Task PromptSignInAsync(CancellationToken cancellationToken);
    }
}
