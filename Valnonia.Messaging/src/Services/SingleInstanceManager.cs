/*
 * Keeps the app to one instance per logon session with a named mutex and a named auto-reset event,
 * both named after the entry assembly. The constructor decides IsPrimaryInstance from whether the
 * mutex was newly created. A later instance calls SignalPrimaryInstance, which writes its
 * arguments to a fixed temp file and sets the event. The primary's StartListening loop then wakes,
 * reads and deletes that file, and passes the lines to its callback. Dispose sets the event to
 * free that loop before it releases and disposes the mutex.
 */
using System;
using System.IO;
using System.Threading;
using Serilog;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Ensures only one instance of the application runs. When a second instance tries to start,
/// it signals the primary instance to show its main window and optionally pass command-line args.
/// The second instance exits quickly after signaling.
/// </summary>
public sealed class SingleInstanceManager : IDisposable
{
    /// <summary>
    /// Both instances build the same temp path from this name plus ".args", which is how the
    /// arguments travel between processes.
    /// </summary>
    private readonly string tempArgsFileName = "ValnoniaMessagingArgs";
    private readonly Mutex mutex;
    private EventWaitHandle? activationEvent;
    private readonly string mutexName;
    private readonly string eventName;
    // Read on each use, since this class is built before LoggingService sets Log.Logger.
    private static ILogger Logger => Log.ForContext<SingleInstanceManager>();
    private bool disposed;

    public SingleInstanceManager()
    {
        var appName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "Valnonia Messaging";
        // The Local\ prefix scopes the mutex and event to the current session, so instances in
        // other sessions do not see them.
        mutexName = "Local\\" + appName + ".SingleInstance";
        eventName = "Local\\" + appName + ".Activate";

        try
        {
            // createdNew is false when another process already holds this name, and then this
            // instance is not primary.
            mutex = new Mutex(initiallyOwned: true, name: mutexName, out var createdNew);
            IsPrimaryInstance = createdNew;
            if (IsPrimaryInstance)
            {
                // Only the primary creates the event; AutoReset means each Set wakes one waiting
                // WaitOne and then resets.
                activationEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
            }
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to create single-instance mutex or activation event. Allowing multiple instances.");
            // On failure this instance acts as primary with no event, so StartListening returns at
            // once; the unnamed mutex keeps the field non-null for Dispose.
            IsPrimaryInstance = true;
            activationEvent = null;
            mutex = new Mutex();
        }
    }

    public bool IsPrimaryInstance { get; }

    public void SignalPrimaryInstance(string[] args)
    {
        try
        {
            var argsPath = Path.Combine(Path.GetTempPath(), tempArgsFileName + ".args");
            // Writes one argument per line; an empty args array leaves an empty file, which the
            // listener reads back as an empty array rather than null.
            File.WriteAllLines(argsPath, args);

            // Try to open the existing event (another instance) and signal it.
            using var existing = EventWaitHandle.OpenExisting(eventName);
            // If no primary has created the event, OpenExisting throws and the exception is only
            // logged, leaving the args file on disk.
            existing.Set();
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "Could not open activation event to signal primary instance.");
        }
    }

    public void StartListening(Action<string[]> onActivate)
    {
        if (!IsPrimaryInstance || activationEvent == null) return;

        // The loop runs on a thread-pool thread, so onActivate is invoked off the UI thread.
        _ = System.Threading.Tasks.Task.Run(() =>
        {
            try
            {
                while (!disposed)
                {
                    // Wait until another instance signals; the wake-up from Dispose is not an
                    // activation.
                    if (activationEvent.WaitOne() && !disposed)
                    {
                        try
                        {
                            var argsPath = Path.Combine(Path.GetTempPath(), tempArgsFileName + ".args");
                            string[]? args = null;
                            // args stays null when no file exists, so the callback must accept
                            // null.
                            if (File.Exists(argsPath))
                            {
                                args = File.ReadAllLines(argsPath);
                                File.Delete(argsPath);
                            }
                            onActivate?.Invoke(args);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warning(ex, "Activation callback threw an exception.");
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Expected during shutdown.
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Error while listening for secondary instance activation signals.");
            }
        });
    }

    public void Dispose()
    {
        if (disposed) return;
        // disposed is set before the event is signalled, so the woken loop sees it, skips the
        // callback and exits.
        disposed = true;
        try
        {
            activationEvent?.Set();
            activationEvent?.Dispose();
        }
        catch (ObjectDisposedException ex)
        {
            Logger.Debug(ex, "ActivationEvent already disposed during Dispose.");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to dispose activationEvent.");
        }

        try
        {
            // ReleaseMutex throws ApplicationException when the calling thread does not own the
            // mutex, such as in a secondary instance; that case is logged as a warning.
            mutex?.ReleaseMutex();
        }
        catch (ApplicationException ex)
        {
            Logger.Warning(ex, "Attempted to release a mutex not owned by the current thread.");
        }
        catch (ObjectDisposedException ex)
        {
            Logger.Debug(ex, "Mutex already disposed before ReleaseMutex.");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Unexpected error while releasing mutex.");
        }

        try
        {
            mutex?.Dispose();
        }
        catch (ObjectDisposedException ex)
        {
            Logger.Debug(ex, "Mutex already disposed.");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to dispose mutex.");
        }
    }
}
