using System;

namespace QuareFen.Account.Startup
{
    /// <summary>
    /// Local record of the startup login screen. It is not an entitlement and it is not user
    /// account state; it only prevents the same screen from appearing every launch.
    /// </summary>
    public interface IStartupLoginJournal
    {
        /// <summary>
        /// Count and last-shown time decide whether the screen appears again; MarkAsDisplayed
        /// updates them.
        /// </summary>
        int DisplayCount { get; }
        DateTime LastDisplayed { get; }
        void MarkAsDisplayed();
    }
}
