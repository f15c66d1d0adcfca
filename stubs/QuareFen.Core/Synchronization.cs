// Stand-in: the cross-process primitives of the outside QuareFen.Core library, and its Forget
// extension, written from the account library's calls.
using QuareFen.Core.Contracts.Interfaces;

namespace QuareFen.Core
{
    /// <summary>
    /// The names of the primitives one product's apps share.
    /// </summary>
    public sealed class SynchronizationPrimitivesNames
    {
        public SynchronizationPrimitivesNames(string productId)
        {
            this.SingleSignOnMutexName = $"{productId}.SingleSignOn";
        }

        public string SingleSignOnMutexName { get; }
    }

    /// <summary>
    /// A named mutex, opened but not owned, since the pass that holds it awaits across threads.
    /// CreatedNew tells whether no other holder had it open.
    /// </summary>
    public sealed class CrossProcessSynchronizationMutex : IDisposable
    {
        private readonly Mutex mutex;

        public CrossProcessSynchronizationMutex(string name)
        {
            this.mutex = new Mutex(false, name, out bool createdNew);
            this.CreatedNew = createdNew;
        }

        public bool CreatedNew { get; }

        public void Dispose()
        {
            this.mutex.Dispose();
        }
    }
}

namespace QuareFen.Core.Contracts.Interfaces
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on unobserved; a fault is logged.
        /// </summary>
        public static void Forget(this Task task, ILogger logger)
        {
            task.ContinueWith(
                t => logger.LogError("A background task failed.", t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
