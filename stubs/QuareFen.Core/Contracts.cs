// Stand-in: the host's contracts, as declared by the outside QuareFen.Core and QuareFen.Telemetry
// libraries. Only the members the account library calls are declared.
namespace QuareFen.Core.Contracts.Interfaces
{
    public interface ILogger
    {
        void LogError(string message, Exception exception = null);

        void LogWarn(string message, Exception exception = null);

        void LogInfo(string message, Exception exception = null);
    }

    /// <summary>
    /// Runs work on the app's own thread.
    /// </summary>
    public interface IDispatcher
    {
        Task InvokeAsync(Action action);
    }

    /// <summary>
    /// Told once when the host has started.
    /// </summary>
    public interface IHostStartupParticipant
    {
        void OnStarted();
    }

    /// <summary>
    /// The address a browser page uses to hand control back to the app.
    /// </summary>
    public interface IReturnToApp
    {
        string GetProtocolUri();
    }
}

namespace QuareFen.Telemetry
{
    public interface ITelemetry
    {
        void SendException(string message, Exception exception);
    }
}
