using System;

namespace QuareFen.Account.Product
{
    /// <summary>
    /// The plan, and only the plan.
    /// </summary>
    public interface IAccountPlan
    {
        event EventHandler Changed;

        /// <summary>
        /// Tier and one-off status are read together; Changed fires when the plan changes.
        /// </summary>
        AccountPlanTier Tier { get; }
        bool IsOneOff { get; }
        long StorageBytes { get; }
    }
}
