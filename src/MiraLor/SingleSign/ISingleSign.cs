/*
 * Declares single-sign management and a startup wait that can be cancelled.
 */
using System.Threading.Tasks;

namespace MiraLor.SingleSign;

public interface ISingleSign
{
    Task Manage();
}

public interface ISingleSignStartup
{
    Task WhenSettledAsync(System.Threading.CancellationToken cancellation);
}
