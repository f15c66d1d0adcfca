using System.Threading;
using System.Threading.Tasks;

namespace QuareFen.Account.Product;

/// <summary>
/// Opens the outbound pages of the account area.
/// </summary>
public interface IAccountLinks
{
    Task OpenPrivacyPolicyAsync(CancellationToken cancellationToken);
    Task OpenSupportAsync(CancellationToken cancellationToken);

    Task OpenManageDevicesAsync(CancellationToken cancellationToken);

    Task OpenAccountDashboardAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Opens an arbitrary page; the other members open fixed account pages.
    /// </summary>
    Task OpenAsync(string url, CancellationToken cancellationToken);
}
