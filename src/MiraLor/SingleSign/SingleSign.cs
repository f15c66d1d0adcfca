/*
 * Keeps the local sign-in state in line with a shared single-sign-on store. Manage subscribes to
 * the store's Changed event and runs one pass, and each later change queues another pass through
 * the dispatcher. A pass holds a one-slot semaphore, then opens a named cross-process mutex and
 * acts only when its CreatedNew is true. With no stored info it signs out a logged-in user. With
 * stored info and either no user or a different account, it signs in by the stored token, hands
 * the result to the login data handler and writes the returned token back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuareFen;
using QuareFen.Account.Login;
using QuareFen.Core;
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.MSConnect;
using QuareFen.Telemetry;
using QuareFen.Windows.SingleSign;
using OfficeSuite.MSConnect.Contracts;
using OfficeSuite.MSConnect.Data;
using OfficeSuite.MSConnect.Exceptions;

namespace MiraLor.SingleSign
{
    public class SingleSign : ISingleSign
    {
        /// <summary>
        /// One slot in the semaphore means only one HandleSingleSignOnInfo pass at a time in this
        /// instance, whether it comes from Manage or from a Changed event.
        /// </summary>
        private const int MaxRequestsNumber = 1;

        private readonly string processesGuardName;

        private readonly IMSConnectService msConnectService;
        private readonly ILoginDataHandler loginDataHandler;
        private readonly IObservableSingleSignStore singleSignStore;
        private readonly ILogger logger;
        private readonly IDispatcher dispatcher;
        private readonly ITelemetry telemetry;
        private SemaphoreSlim reentrancyGuard;

        public SingleSign(
            Func<IObservableSingleSignStore> storageFactory,
            IMSConnectService msConnectService,
            ILoginDataHandler loginDataHandler,
            IDispatcher dispatcher,
            ILogger logger,
            ITelemetry telemetry,
            string productId)
        {
            // The store is created once and kept for the instance's lifetime; Manage subscribes to
            // its Changed event.
            singleSignStore = storageFactory.Invoke();

            this.msConnectService = msConnectService
                ?? throw new ArgumentNullException(nameof(msConnectService));
            this.loginDataHandler = loginDataHandler
                ?? throw new ArgumentNullException(nameof(loginDataHandler));
            this.logger = logger;
            this.dispatcher = dispatcher;
            this.telemetry = telemetry;

            if (string.IsNullOrWhiteSpace(productId))
            {
                throw new ArgumentNullException(nameof(productId));
            }

            // The mutex name comes from the productId-based names object; a blank productId has
            // already been rejected above.
            SynchronizationPrimitivesNames synchronizationPrimitivesNames = new(productId);
            this.processesGuardName = synchronizationPrimitivesNames.SingleSignOnMutexName;

            this.reentrancyGuard = new(MaxRequestsNumber);
        }

        public async Task Manage()
        {
            // Subscribing before the first pass means a change made while that pass runs still
            // queues a later pass.
            singleSignStore.Changed += SingleSignStoreInfoChanged;

            await HandleSingleSignOnInfo();
        }

        private async Task HandleSingleSignOnInfo()
        {
            // The wait is taken before the try, so the Release in finally always matches a
            // completed wait. The user is read after the wait, so it reflects any earlier pass.
            await reentrancyGuard.WaitAsync();
            var currentUser = msConnectService.User;

            try
            {
                using CrossProcessSynchronizationMutex crossProcessSynchronizationMutex
                    = new(processesGuardName);

                // When the mutex was not created new, the pass does nothing except release the
                // semaphore.
                if (crossProcessSynchronizationMutex.CreatedNew)
                {
                    SingleSignInfo info = singleSignStore.Read();
                    // With no stored info there is no shared sign-in, so a logged-in user is
                    // signed out to match.
                    if (info is null)
                    {
                        if (currentUser.IsLogged)
                        {
                            await TrySingleSignOut(currentUser);
                        }
                    }
                    else
                    {
                        // For example, with stored account A and user logged in as B, the pass
                        // signs in as A. Logged in as A, nothing happens. Not logged in, the pass
                        // signs in as A.
                        bool hasAccChanged = currentUser.IsLogged && info.AccountId != currentUser.Account;
                        if (!currentUser.IsLogged || hasAccChanged)
                        {
                            try
                            {
                                LoginData loginData = await msConnectService.Api.SignInByToken(info.AccountId, info.Token, CancellationToken.None);

                                await loginDataHandler.HandleAsync(
                                    new SignInAttempt(loginData, info.LoginType, true, "SingleSignOn"), CancellationToken.None);

                                // The server's returned token and account replace the stored ones,
                                // keeping the stored login type.
                                singleSignStore.UpdateToken(
                                    loginData.Token,
                                    loginData.AccountId,
                                    info.LoginType);
                            }
                            catch (ServerUnavailableException serverUnavailableEx)
                            {
                                // An unavailable server leaves the store untouched and only signs
                                // out a user who is logged in.
                                logger.LogWarn($"SingleSignOn by token failed with web exception: {serverUnavailableEx}");
                                await TrySingleSignOut(currentUser);
                            }
                            catch (Exception ex)
                            {
                                logger.LogInfo("SingleSignOn by token failed.", ex);
                                telemetry.SendException("SingleSignOn by token failed.", ex);

                                // Any other failure logs out and clears the shared store.
                                await msConnectService.TryLogout();
                                singleSignStore.Clear();
                            }
                        }
                    }
                }
            }
            finally
            {
                reentrancyGuard.Release();
            }
        }

        // fire and forget method
        private void SingleSignStoreInfoChanged(object sender, EventArgs e)
        {
            // The handler returns at once; both the dispatched call and the pass it starts are
            // left running, with failures sent to the logger.
            dispatcher.InvokeAsync(() => HandleSingleSignOnInfo().Forget(logger))
                .Forget(logger);
        }

        private async Task TrySingleSignOut(
            QuareFen.MSConnect.Login.User currentUser)
        {
            if (currentUser.IsLogged)
            {
                logger.LogInfo("Log out current user due to single sign on fail.");
                await msConnectService.TrySingleSignOut();
            }
        }
    }
}
