/*
 * Exposes a single read-only partner flag and offers no way to set it.
 */
namespace QuareFen.Account.Product;

public interface IPartnerBadge
{
    bool IsUpSwellPartner { get; }
}
