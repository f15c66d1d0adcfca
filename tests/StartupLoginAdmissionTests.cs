/*
 * Tests StartupLoginAdmission's decision on whether to show the login at startup. A fixed clock
 * and a journal stand in for the real ones, and the journal reports a display count and a
 * last-display time set daysAgo before Now. Going by the test names, the policy's arguments are
 * whether it is enabled, the maximum number of views, and the frequency in days.
 */
using QuareFen.Account.Startup;

namespace QuareFen.Account.Tests
{
    public class StartupLoginAdmissionTests
    {
        private static readonly DateTimeOffset Now = new(2026, 3, 10, 12, 0, 0, TimeSpan.Zero);

        [Fact]
        public void APremiumSignedOutUserIsShownTheLoginOnceFrequencyDaysHavePassed()
        {
            // 2 displays under a cap of 3, and 7.5 days since the last display against a 7-day
            // frequency, so every condition allows it.
            Assert.True(Admission(new StartupLoginPolicy(true, 3, 7), 2, daysAgo: 7.5)
                .ShouldShowLoginAtStartup(isAnyDialogDisplayed: false, isPremium: true, isLogged: false));
        }

        [Theory]
        [InlineData(false, false, true, false)]
        [InlineData(true, true, true, false)]
        [InlineData(true, false, false, false)]
        [InlineData(true, false, true, true)]
        public void EachConditionRefuses(bool isEnabled, bool isAnyDialogDisplayed, bool isPremium, bool isLogged)
        {
            Assert.False(Admission(new StartupLoginPolicy(isEnabled, 0, 0), 0, daysAgo: 30)
                .ShouldShowLoginAtStartup(isAnyDialogDisplayed, isPremium, isLogged));
        }

        [Theory]
        [InlineData(3, 3, false)]
        [InlineData(0, 100, true)]
        public void MaxViewsCapsTheDisplaysAndZeroMeansNoCap(int maxViews, int displayCount, bool expected)
        {
            Assert.Equal(expected, Admission(new StartupLoginPolicy(true, maxViews, 7), displayCount, daysAgo: 30)
                .ShouldShowLoginAtStartup(false, true, false));
        }

        [Fact]
        public void ExactlyFrequencyDaysIsNotYetEnough()
        {
            // 7 elapsed days against a frequency of 7 is refused, so the elapsed time must be
            // strictly greater.
            Assert.False(Admission(new StartupLoginPolicy(true, 0, 7), 1, daysAgo: 7)
                .ShouldShowLoginAtStartup(false, true, false));
        }

        private static StartupLoginAdmission Admission(StartupLoginPolicy policy, int displayCount, double daysAgo)
        {
            // The last display is given as a UTC DateTime, to match the UTC clock.
            var journal = new Journal(displayCount, Now.UtcDateTime.AddDays(-daysAgo));
            return new StartupLoginAdmission(policy, journal, new FixedTime(Now));
        }

        private sealed class FixedTime(DateTimeOffset now) : TimeProvider
        {
            public override DateTimeOffset GetUtcNow() => now;
        }

        private sealed class Journal(int displayCount, DateTime lastDisplayed) : IStartupLoginJournal
        {
            public int DisplayCount => displayCount;

            public DateTime LastDisplayed => lastDisplayed;

            /// <summary>
            /// Left empty because these tests only check the decision and never record a display.
            /// </summary>
            public void MarkAsDisplayed()
            {
            }
        }
    }
}
