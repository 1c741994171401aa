using Valnonia.Messaging.Core.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Valnonia.Messaging.Services
{
    /// <summary>
    /// Provides dispatcher mapping to the main UI dispatcher thread.
    /// </summary>
    public class DispatcherService : IDispatcherService
    {
        /// <summary>
        /// All calls go through this one dispatcher, the UI thread's in the class summary.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        public DispatcherService(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void Invoke(Action action)
        {
            // Blocks the caller until the action finishes on the dispatcher thread.
            _dispatcher.Invoke(action);
        }

        public Task InvokeAsync(Func<Task> action)
        {
            // Unwrapped, so the returned Task finishes when the delegate's own Task completes and
            // carries its exceptions.
            return _dispatcher.InvokeAsync(action).Task.Unwrap();
        }
    }
}
