/*
 * Runs the single-sign-on manager's first pass after host startup and exposes a task that
 * completes when that pass ends. OnStarted starts the pass without waiting. Because it yields
 * first, OnStarted returns before Manage runs. The settled task is completed in finally, so
 * success, failure or a disabled setting all settle it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuareFen.Core.Contracts.Interfaces;

namespace MiraLor.SingleSign
{
    /// <summary>
    /// Runs ISingleSign.Manage once at host startup and reports when that
    /// first pass has settled.
    /// </summary>
    public sealed class SingleSignStartup : IHostStartupParticipant, ISingleSignStartup
    {
        /// <summary>
        /// The factory is invoked only when enabled, so a disabled host never creates the
        /// ISingleSign.
        /// </summary>
        private readonly Func<ISingleSign> singleSign;
        private readonly bool isEnabled;
        private readonly ILogger logger;

        /// <summary>
        /// Waiters resume asynchronously instead of running inline inside TrySetResult.
        /// </summary>
        private readonly TaskCompletionSource settled = new(
            TaskCreationOptions.RunContinuationsAsynchronously);

        public SingleSignStartup(
            Func<ISingleSign> singleSign,
            bool isEnabled,
            ILogger logger)
        {
            ArgumentNullException.ThrowIfNull(singleSign);
            ArgumentNullException.ThrowIfNull(logger);

            this.singleSign = singleSign;
            this.isEnabled = isEnabled;
            this.logger = logger;
        }

        public void OnStarted()
        {
            async Task Settle()
            {
                try
                {
                    if (isEnabled)
                    {
                        // Without this yield the pass would start synchronously inside OnStarted.
                        await Task.Yield();

                        await singleSign.Invoke().Manage();
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError("The single sign-on's first pass failed.", ex);
                }
                finally
                {
                    // TrySetResult does not throw if OnStarted runs more than once.
                    settled.TrySetResult();
                }
            }

            Settle().Forget(logger);
        }

        /// <summary>
        /// Cancellation only stops this wait; the pass itself keeps running.
        /// </summary>
        public Task WhenSettledAsync(CancellationToken cancellation)
            => settled.Task.WaitAsync(cancellation);
    }
}
