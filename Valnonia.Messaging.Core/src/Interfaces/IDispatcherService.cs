namespace Valnonia.Messaging.Core.Interfaces
{
    /// <summary>
    /// Runs work on the UI thread.
    /// </summary>
    public interface IDispatcherService
    {
        void Invoke(Action action);
        Task InvokeAsync(Func<Task> action);
    }

    public interface IDispatcherTimer
    {
        event EventHandler? Tick;

        /// <summary>
        /// Milliseconds between ticks.
        /// </summary>
        double Interval { get; set; }

        void Start();
        void Stop();
    }

    public interface IDispatcherTimerFactory
    {
        IDispatcherTimer Create();
    }
}
