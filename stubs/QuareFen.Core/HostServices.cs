// Stand-in: the host services the outside QuareFen.Core and QuareFen.Telemetry libraries give an
// app, in their plainest working form.
using QuareFen.Core.Contracts.Interfaces;

namespace QuareFen.Core
{
    /// <summary>
    /// Writes each entry as one line on the console.
    /// </summary>
    public sealed class ConsoleLogger : ILogger
    {
        public void LogError(string message, Exception exception = null)
        {
            Write("error", message, exception);
        }

        public void LogWarn(string message, Exception exception = null)
        {
            Write("warn", message, exception);
        }

        public void LogInfo(string message, Exception exception = null)
        {
            Write("info", message, exception);
        }

        private static void Write(string level, string message, Exception exception)
        {
            Console.WriteLine(exception == null ? $"[{level}] {message}" : $"[{level}] {message} {exception.Message}");
        }
    }

    /// <summary>
    /// Runs each action on the thread pool, off the caller's thread, as a UI dispatcher would.
    /// </summary>
    public sealed class TaskDispatcher : IDispatcher
    {
        public Task InvokeAsync(Action action)
        {
            return Task.Run(action);
        }
    }

    /// <summary>
    /// The app's protocol address, as given.
    /// </summary>
    public sealed class ReturnToApp : IReturnToApp
    {
        private readonly string uri;

        public ReturnToApp(string uri)
        {
            this.uri = uri;
        }

        public string GetProtocolUri()
        {
            return this.uri;
        }
    }
}

namespace QuareFen.Telemetry
{
    /// <summary>
    /// Sends each exception into the log.
    /// </summary>
    public sealed class LoggedTelemetry : ITelemetry
    {
        private readonly ILogger logger;

        public LoggedTelemetry(ILogger logger)
        {
            this.logger = logger;
        }

        public void SendException(string message, Exception exception)
        {
            this.logger.LogError($"telemetry: {message}", exception);
        }
    }
}
