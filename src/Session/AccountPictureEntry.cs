namespace QuareFen.Account.Session
{
    /// <summary>
    /// One account's stored picture.
    /// </summary>
    public sealed record AccountPictureEntry;
}
