/*
 * Decides whether to show the login dialog at startup. A premium, logged-out user with no other
 * dialog open, under an enabled policy, qualifies. The policy's view cap and day frequency are
 * then checked against the journal.
 */
using System;

namespace QuareFen.Account.Startup;

/// <summary>
/// Decides whether the host opens its login dialog at startup.
/// </summary>
public class StartupLoginAdmission
{
    private readonly StartupLoginPolicy policy;
    private readonly IStartupLoginJournal journal;
    private readonly TimeProvider timeProvider;

    public StartupLoginAdmission(
        StartupLoginPolicy policy,
        IStartupLoginJournal journal,
        TimeProvider timeProvider)
    {
        this.policy = policy;
        this.journal = journal;
        this.timeProvider = timeProvider;
    }

    public bool ShouldShowLoginAtStartup(bool isAnyDialogDisplayed, bool isPremium, bool isLogged)
    {
        if (!(policy.IsEnabled && !isAnyDialogDisplayed && isPremium && !isLogged))
        {
            return false;
        }

        // A MaxViews of 0 means no cap; with MaxViews 3 and a count of 3, the dialog is capped.
        bool capReached = policy.MaxViews != 0 && journal.DisplayCount >= policy.MaxViews;
        // The check is strictly greater than Frequency days: with Frequency 7, a dialog last shown
        // 7.5 days ago counts as elapsed.
        bool elapsed = (timeProvider.GetUtcNow().UtcDateTime - journal.LastDisplayed).TotalDays > policy.Frequency;

        return !capReached && elapsed;
    }
}
