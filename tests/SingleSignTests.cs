/*
 * Tests that a SingleSign built on app B's side follows the sign-in state that app A writes to a
 * record file both apps share, with one scripted server as the account server. The constructor
 * builds both apps on the same path and server, then registers and validates one account. Each
 * test signs one app in and then runs a pass, either by calling Manage directly or through
 * SingleSignStartup. It then checks B's connection user and the record. Eventually polls because
 * the test expects B to see A's sign-out some time after it happens, not at once.
 */
using MiraLor.SingleSign;
using OfficeSuite.MSConnect.Data;
using QuareFen.Core;
using QuareFen.MSConnect.Login;
using QuareFen.Telemetry;

namespace QuareFen.Account.Tests
{
    /// <summary>
    /// Two sibling apps over one account server and one record file: A signs in and out, B follows.
    /// </summary>
    public class SingleSignTests
    {
        private const string Email = "ana@example.com";
        private const string Password = "secret-1";

        private readonly ScriptedServer server = new();
        private readonly string recordPath = App.NewRecordPath();
        /// <summary>
        /// A fresh id for each test instance; the mutex test derives its mutex name from this same
        /// id, so the name matches the one SingleSign is given.
        /// </summary>
        private readonly string productId = Guid.NewGuid().ToString("N");
        private readonly App a;
        private readonly App b;
        private readonly SingleSign singleSign;

        public SingleSignTests()
        {
            this.a = new App(this.server, this.recordPath);
            this.b = new App(this.server, this.recordPath);
            // SingleSign gets only B's record accessor, connection and handler, so anything it
            // changes shows up on B, while A's only link to B is the shared record file.
            this.singleSign = new SingleSign(
                () => this.b.Record, this.b.Connection, this.b.Handler, new TaskDispatcher(), App.Logger, new LoggedTelemetry(App.Logger), this.productId);
            // The constructor cannot await, so registration is blocked on with Wait before the
            // validation link is followed.
            this.server.Register(Email, Password, default).Wait();
            this.server.FollowValidationLink(Email);
        }

        private string AccountId => this.server.FindAccount(Email).Id;

        [Fact]
        public async Task ManageSignsTheSiblingInByTokenAndFollowsTheSignOut()
        {
            await this.a.SignIn.SignInWithPasswordAsync(Email, Password, "test", default);
            // Keeping A's saved token lets the test show later that B's pass stored a different,
            // refreshed one.
            string savedToken = this.a.Record.Read().Token;

            await this.singleSign.Manage();

            Assert.Equal(new User(true, this.AccountId), this.b.Connection.User);
            string refreshed = this.b.Record.Read().Token;
            Assert.NotEqual(savedToken, refreshed);
            // Offering the refreshed token straight to the server shows that the server takes the
            // token B stored.
            await this.server.SignInByToken(this.AccountId, refreshed, default);

            await this.a.SignIn.SignOutAsync();
            await Eventually(() => !this.b.Connection.User.IsLogged);
        }

        [Fact]
        public async Task StartupSignsTheSiblingIn()
        {
            await this.a.SignIn.SignInWithPasswordAsync(Email, Password, "test", default);
            var startup = new SingleSignStartup(() => this.singleSign, true, App.Logger);

            startup.OnStarted();
            await startup.WhenSettledAsync(Timeout());

            Assert.Equal(new User(true, this.AccountId), this.b.Connection.User);
        }

        [Fact]
        public async Task ARecordTheServerDoesNotTakeSignsTheSiblingOutAndIsCleared()
        {
            await this.b.SignIn.SignInWithPasswordAsync(Email, Password, "test", default);
            // The shared record now names an account the server does not know, while B is signed
            // in on its own, so Manage must sign B out and clear the record.
            this.a.Record.Save("another-account", "stale-token", LoginKind.Email);

            await this.singleSign.Manage();

            Assert.False(this.b.Connection.User.IsLogged);
            Assert.Null(this.b.Record.Read());
        }

        [Fact]
        public async Task APassFindingTheMutexHeldDoesNothing()
        {
            await this.a.SignIn.SignInWithPasswordAsync(Email, Password, "test", default);
            // Holding the named mutex here makes the pass find it taken, so B stays signed out
            // even though A has signed in.
            using var held = new CrossProcessSynchronizationMutex(new SynchronizationPrimitivesNames(this.productId).SingleSignOnMutexName);

            await this.singleSign.Manage();

            Assert.False(this.b.Connection.User.IsLogged);
        }

        [Fact]
        public async Task StartupSettlesWhenDisabledOrWhenManageThrows()
        {
            bool asked = false;
            // The factory sets asked, so the later assertion shows a disabled startup never builds
            // a SingleSign.
            var disabled = new SingleSignStartup(() => { asked = true; return this.singleSign; }, false, App.Logger);
            disabled.OnStarted();
            await disabled.WhenSettledAsync(Timeout());
            Assert.False(asked);

            // A record that can't be read makes the pass throw.
            File.WriteAllText(this.recordPath, "not a record");
            // The same unreadable record makes Manage throw; startup must still settle within the
            // timeout and leave B signed out.
            var failing = new SingleSignStartup(() => this.singleSign, true, App.Logger);
            failing.OnStarted();
            await failing.WhenSettledAsync(Timeout());
            Assert.False(this.b.Connection.User.IsLogged);
        }

        private static CancellationToken Timeout()
        {
            // Bounds each WhenSettledAsync wait at ten seconds, so a startup that never settles
            // cannot hang the test.
            return new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
        }

        private static async Task Eventually(Func<bool> condition)
        {
            // Up to 200 checks 50 ms apart, about ten seconds in all; the assertion after the loop
            // checks one last time.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }

            Assert.True(condition());
        }
    }
}
