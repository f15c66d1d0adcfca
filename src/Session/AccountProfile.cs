namespace QuareFen.Account.Session
{
    /// <summary>
    /// The signed-in account's profile.
    /// </summary>
    public sealed record AccountProfile;
}
