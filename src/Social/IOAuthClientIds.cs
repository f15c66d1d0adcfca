namespace QuareFen.Account.Social
{
    /// <summary>
    /// The public identifiers the three providers' own SDKs need - which app is asking.
    /// </summary>
    public interface IOAuthClientIds
    {
        /// <summary>
        /// One identifier per provider, matching SocialProvider.
        /// </summary>
        string Google { get; }

        string Facebook { get; }

        string Apple { get; }
    }
}
