// Plays two sibling apps that call the library, wiring the real classes over the stand-ins in
// stubs/, and runs each of its calls once on the address, password and name it is given.
using MiraLor.SingleSign;
using OfficeSuite.MSConnect;
using QuareFen.Account.Example;
using QuareFen.Account.Login;
using QuareFen.Account.Social;
using QuareFen.Account.Startup;
using QuareFen.Core;
using QuareFen.MSConnect;
using QuareFen.MSConnect.Features;
using QuareFen.MSConnect.Services;
using QuareFen.Telemetry;
using QuareFen.Windows.SingleSign;

// A missing argument becomes an empty string rather than null, so the calls below still run, on an
// empty address.
string email = args.ElementAtOrDefault(0) ?? string.Empty;
string password = args.ElementAtOrDefault(1) ?? string.Empty;
string fullName = args.ElementAtOrDefault(2) ?? string.Empty;

var logger = new ConsoleLogger();
var analytics = new PrintedAnalytics();
var premium = new PremiumService();
var server = new AccountServer();
// Both apps share one account server and one single sign-on record.
string recordPath = Path.Combine(Path.GetTempPath(), "quarefen-example", $"{Guid.NewGuid():N}.json");

// Wire reads recordPath, server, premium, analytics and logger, so it can only be called after
// they are assigned.
var (recordA, connectionA, handlerA, completionA) = Wire();
var signIn = new SignInService(server, connectionA, completionA, new AppRegistration(), analytics, logger);
var social = new SocialSignInFlow(
    new ProviderPage(server, email, fullName), new CompletionPage(), new ReturnToApp("quarefen-example://signed-in"),
    server, completionA, analytics, logger);

// A second Wire gives app B its own objects, but its record opens the same path as app A's. That
// shared file is what lets B follow A.
var (recordB, connectionB, handlerB, _) = Wire();
var singleSignB = new SingleSign(
    () => recordB, connectionB, handlerB, new TaskDispatcher(), logger, new LoggedTelemetry(logger), "quarefen-example");
var startupB = new SingleSignStartup(() => singleSignB, true, logger);

Console.WriteLine($"the address is well-formed: {EmailAddress.IsWellFormed(email)}");
Console.WriteLine($"register: {await signIn.RegisterAsync(new NewAccount(email, password, fullName, false), "example", default)}");
Console.WriteLine($"look up the identity: {await signIn.FindIdentityAsync(email, default)}");
// The cast lets ?? join the call's result with a string: a null result prints "sent".
Console.WriteLine($"send the validation again: {(object)await signIn.ResendValidationAsync(email, default) ?? "sent"}");
// FollowValidationLink indexes the dictionary directly and throws for an address with no account,
// hence the check.
if (server.FindAccount(email) != null)
{
    server.FollowValidationLink(email);
}

// This runs after verification because Login refuses an unverified account with NotVerified.
Console.WriteLine($"sign in with the password: {await signIn.SignInWithPasswordAsync(email, password, "example", default)}");
Console.WriteLine($"ask for a password reset: {(object)await signIn.ResetPasswordAsync(email, default) ?? "sent"}");

// App B starts only after app A has signed in, so it can pick up the existing sign-in from the
// record.
startupB.OnStarted();
await startupB.WhenSettledAsync(default);
Console.WriteLine($"app B starts, following the record: {connectionB.User}");

await signIn.SignOutAsync();
Console.WriteLine($"sign out: {connectionA.User}");
await WhenAsync(() => !connectionB.User.IsLogged);
Console.WriteLine($"app B follows the record: {connectionB.User}");

// Both providers use the page's single address. The first redeemed code creates or links that
// account, and the second adds its provider to it.
foreach (SocialProvider provider in new[] { SocialProvider.Google, SocialProvider.Apple })
{
    ProviderAuthorization authorization = await social.AuthorizeAsync(provider, default);
    Console.WriteLine($"authorise with {provider}: {authorization}");
    if (authorization is ProviderAuthorization.Granted granted)
    {
        Console.WriteLine($"sign in with the {provider} code: {await social.SignInAsync(granted, "example", default)}");
    }
}

// If the Google code was redeemed, the server now reports Google as true. IdentityInfo has no
// Apple field.
Console.WriteLine($"look up the identity: {await signIn.FindIdentityAsync(email, default)}");
await WhenAsync(() => connectionB.User.IsLogged);
Console.WriteLine($"app B follows the record: {connectionB.User}");

var admission = new StartupLoginAdmission(new StartupLoginPolicy(true, 3, 7), new StartupJournal(), TimeProvider.System);
Console.WriteLine($"show the login at startup: {admission.ShouldShowLoginAtStartup(false, premium.IsPremium, connectionB.User.IsLogged)}");

// One app's stand-ins and the classes that complete its sign-ins.
(SingleSignFile, MSConnectService, LoginDataHandler, SignInCompletion) Wire()
{
    var record = new SingleSignFile(recordPath);
    var connection = new MSConnectService(server, record);
    var handler = new LoginDataHandler(
        new NullSubscriptionLinker(), server, connection, new ProductRelevantFeatures(["edit", "sync"], ["sync"]),
        new ActivationKeyProvider(null), logger);
    return (record, connection, handler, new SignInCompletion(handler, record, new SubscriptionMode(), premium, analytics, logger));
}

// The sibling follows through a file watcher, so its answer comes a moment later.
static async Task WhenAsync(Func<bool> condition)
{
    // The wait is capped at 40 checks 50 ms apart, about two seconds. It returns without error on
    // timeout, so the next line prints whatever state B has reached.
    for (int i = 0; i < 40 && !condition(); i++)
    {
        await Task.Delay(50);
    }
}
