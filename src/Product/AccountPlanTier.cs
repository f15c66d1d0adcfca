/*
 * Names the three plan tiers that IAccountPlan.Tier reports.
 */
namespace QuareFen.Account.Product
{
    public enum AccountPlanTier
    {
        Free,
        Premium,
        Ultimate,
    }
}
