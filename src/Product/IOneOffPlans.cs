namespace QuareFen.Account.Product;

/// <summary>The product names and links of the one-off editions.</summary>
public interface IOneOffPlans
{
    /// <summary>
    /// Each lookup is keyed by a one-off edition name.
    /// </summary>
    string GetPlanName(string oneOffEdition);

    string GetDownloadUrl(string oneOffEdition);

    string GetPlansUrl(string oneOffEdition);
}
