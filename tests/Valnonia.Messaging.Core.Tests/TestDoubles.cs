/*
 * Provides the in-memory and recording implementations that the tests build services on.
 * MemoryConfig and PackagedStore hold settings in dictionaries; RecordingBridge and RecordingPage
 * log outgoing calls as text. ManualTimer and InlineDispatcher make timing and threading happen
 * only when a test says so. DiskFileSystem, TempDir and LocalPod use a real temp folder and a real
 * loopback HTTP listener. Fake<T> covers any other interface through DispatchProxy, logging calls
 * by method name and answering from a per-method table.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Tests;

/// <summary>
/// Hand-written stand-ins for the interfaces at the program's edges (registry, page, timers,
/// dialogs, disk), shared by the test files.
/// </summary>
internal sealed class MemoryConfig : IConfigurationProvider
{
    /// <summary>
    /// Keying on (source, key) lets one setting hold a different value in each source, which the
    /// precedence tests rely on.
    /// </summary>
    public readonly Dictionary<(SettingSource, string), object> Values = new();

    public MemoryConfig With(SettingSource source, string key, object value)
    {
        Values[(source, key)] = value;
        return this;
    }

    /// <summary>
    /// Returns the stored object exactly as stored, with no type conversion.
    /// </summary>
    public object? GetValue(SettingSource source, string key, object? defaultValue = null) =>
        Values.TryGetValue((source, key), out var v) ? v : defaultValue;

    public void SetValue(SettingSource source, string key, object value) => Values[(source, key)] = value;

    /// <summary>
    /// Passing a packaged store marks the build as packaged. Without one, an empty store is still
    /// supplied but the package reports unpackaged.
    /// </summary>
    public AppSettingsService Settings(PackagedStore? packaged = null) =>
        new(this, new Package(packaged != null), packaged ?? new PackagedStore());
}

internal sealed record Package(bool IsPackaged, string? LocalCachePath = null) : IPackageService;

internal sealed class PackagedStore : IPackagedSettingsService
{
    public readonly Dictionary<string, object> Values = new();
    /// <summary>
    /// A missing key gives null.
    /// </summary>
    public object? GetObject(string key) => Values.GetValueOrDefault(key);
    public void SetBool(string key, bool value) => Values[key] = value;
    public void SetString(string key, string value) => Values[key] = value;
    public void SetInt(string key, int value) => Values[key] = value;
}

/// <summary>
/// The page end of the bridge: records each call as "kind:value".
/// </summary>
internal sealed class RecordingBridge : IManaSSFBridge
{
    /// <summary>
    /// Entries read kind:value. Some calls log only the kind, and SendCallNotificationCallback logs
    /// the action rather than the id.
    /// </summary>
    public readonly List<string> Calls = new();
    public bool IsClientReady { get; set; }
    public bool IsInitialLoadComplete { get; set; }

    private Task Record(string call)
    {
        Calls.Add(call);
        return Task.CompletedTask;
    }

    /// <summary>
    /// This call is synchronous and logs start:threshold directly rather than through Record.
    /// </summary>
    public void StartActivity(int threshold) => Calls.Add($"start:{threshold}");
    public Task SendActivity(uint idleTimeInMs) => Record($"activity:{idleTimeInMs}");
    public Task SendProtocol(string uri) => Record($"protocol:{uri}");
    public Task SendPhoneNumber(string uri) => Record($"phone:{uri}");
    public Task SendPresenceStatus(string status) => Record($"presence:{status}");
    public Task SendScreenSnippet(string screenSnippet) => Record("snippet");
    public Task SendWriteImageToClipboard(string sourceUri) => Record("clipboard");
    /// <summary>
    /// A null toast id is logged as toast: with nothing after the colon.
    /// </summary>
    public Task SendToastClick(int? toastId, IToastNotificationViewModel toastData) => Record($"toast:{toastId}");
    public Task SendCallNotificationCallback(int toastId, string action, ICallNotificationViewModel toastData) => Record($"call:{action}");
    public Task SendBoundChanges(int x, int y, uint width, uint height, string windowName) => Record("bounds");
    public Task SendMiniViewChange(bool isMiniViewEnabled) => Record("miniview");
}

/// <summary>
/// The page's message channel; each posted message is kept as its JSON text.
/// </summary>
internal sealed class RecordingPage : IWebMessageService
{
    public readonly List<string> Posted = new();
    /// <summary>
    /// Optional hook, called with the original message object after it has been logged.
    /// </summary>
    public Action<object>? OnPost;

    public void PostMessage(object message)
    {
        // Default JsonSerializer options apply, so the text uses the message's own property names
        // in declared order; the tests compare against exactly that.
        Posted.Add(JsonSerializer.Serialize(message));
        OnPost?.Invoke(message);
    }

    /// <summary>
    /// No script runs; the returned task is already complete.
    /// </summary>
    public Task ExecuteScriptAsync(string script) => Task.CompletedTask;
}

/// <summary>
/// Start and Stop only flip IsRunning. Tick fires only from Fire, and Fire raises it even while the
/// timer is stopped.
/// </summary>
internal sealed class ManualTimer : IDispatcherTimer
{
    public event EventHandler? Tick;
    public double Interval { get; set; }
    public bool IsRunning { get; private set; }
    public void Start() => IsRunning = true;
    public void Stop() => IsRunning = false;
    public void Fire() => Tick?.Invoke(this, EventArgs.Empty);
}

internal sealed class ManualTimerFactory : IDispatcherTimerFactory
{
    /// <summary>
    /// Timers are kept in creation order, so index 0 is the first timer a service asked for.
    /// </summary>
    public readonly List<ManualTimer> Created = new();

    public IDispatcherTimer Create()
    {
        var timer = new ManualTimer();
        Created.Add(timer);
        return timer;
    }
}

internal sealed class InlineDispatcher : IDispatcherService
{
    /// <summary>
    /// Runs actions synchronously on the calling thread, so dispatched work has finished when the
    /// call returns.
    /// </summary>
    public void Invoke(Action action) => action();
    public Task InvokeAsync(Func<Task> action) => action();
}

internal sealed class MessageBoxes : IMessageBoxService
{
    public readonly List<(string Message, string Title)> Shown = new();

    public MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxIcon icon)
    {
        Shown.Add((message, title));
        // Every box answers Ok.
        return MessageBoxResult.Ok;
    }
}

internal sealed class AppHost : IAppHost
{
    public int Shutdowns;
    public void Restart() { }
    public void ShutdownApp() => Shutdowns++;
}

/// <summary>
/// The real disk under a temp folder; only opening a folder in the shell is recorded instead.
/// </summary>
internal sealed class DiskFileSystem : IFileSystemService
{
    public readonly List<string> Opened = new();

    public Task WriteAllTextAsync(string path, string contents) => File.WriteAllTextAsync(path, contents);
    public bool DirectoryExists(string path) => Directory.Exists(path);
    public void CreateDirectory(string path) => Directory.CreateDirectory(path);

    public IEnumerable<string> GetFiles(string path, string searchPattern, bool recursive) =>
        Directory.GetFiles(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

    public void CopyFile(string source, string destination, bool overwrite) => File.Copy(source, destination, overwrite);
    public void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);
    public void CreateZipFromDirectory(string sourceDirectory, string destinationZipFile) => ZipFile.CreateFromDirectory(sourceDirectory, destinationZipFile);
    /// <summary>
    /// Nothing is launched; the file name is only recorded.
    /// </summary>
    public void StartProcess(string fileName, bool useShellExecute) => Opened.Add(fileName);
}

/// <summary>
/// A temp folder removed when the test ends.
/// </summary>
internal sealed class TempDir : IDisposable
{
    /// <summary>
    /// Created at construction as a new subfolder whose name starts with the valnonia-tests-
    /// prefix.
    /// </summary>
    public readonly string Path = Directory.CreateTempSubdirectory("valnonia-tests-").FullName;

    /// <summary>
    /// Creates any missing folders on the relative path, writes the contents (x by default) and
    /// returns the full path.
    /// </summary>
    public string File(string relative, string contents = "x")
    {
        var full = System.IO.Path.Combine(Path, relative);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full)!);
        System.IO.File.WriteAllText(full, contents);
        return full;
    }

    /// <summary>
    /// Deletes recursively, removing everything written under the folder.
    /// </summary>
    public void Dispose() => Directory.Delete(Path, true);
}

/// <summary>
/// A pod on 127.0.0.1 answering each path with a fixed status and body; unknown paths get 404.
/// </summary>
internal sealed class LocalPod : IDisposable
{
    private readonly HttpListener listener = new();
    /// <summary>
    /// Keyed by the request's absolute path. Requested is appended from the serve loop under a
    /// lock.
    /// </summary>
    public readonly Dictionary<string, (int Status, string Body)> Routes = new();
    public readonly List<string> Requested = new();
    public readonly string Url;

    public LocalPod()
    {
        Url = $"http://127.0.0.1:{FreePort()}";
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        _ = ServeAsync();
    }

    public static int FreePort()
    {
        // Binding to port 0 makes the OS pick an unused port, which is read back and then
        // released.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Serves requests one at a time while listening. GetContextAsync throws once the listener
    /// closes, and that ends the loop.
    /// </summary>
    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }

            var path = context.Request.Url!.AbsolutePath;
            lock (Requested) Requested.Add(path);
            // An unknown path gets (404, empty body).
            var (status, body) = Routes.GetValueOrDefault(path, (404, ""));
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Closing the listener ends ServeAsync.
    /// </summary>
    public void Dispose() => listener.Close();
}

internal sealed class ProtocolRegistration : IProtocolRegistrationService
{
    public int Registered;
    public readonly List<PhoneNumberProtocol> Phone = new();
    /// <summary>
    /// Registered counts calls; Phone accumulates protocols across every call.
    /// </summary>
    public void RegisterProtocols(string? executablePath) => Registered++;
    public void RegisterPhoneNumberProtocols(IEnumerable<PhoneNumberProtocol> protocols) => Phone.AddRange(protocols);
}

/// <summary>
/// A stand-in for any other interface: records each call as "Method" or "Method:arg,arg" and
/// answers from Answers by method name, else with the type's default (a completed task for Task).
/// Handlers added to its events are kept in Events by event name.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    public readonly List<string> Calls = new();
    public readonly Dictionary<string, Func<object?>> Answers = new();
    public readonly Dictionary<string, Delegate> Events = new();

    /// <summary>
    /// DispatchProxy.Create returns a generated T that routes calls to Invoke. The cast exposes
    /// this proxy's recorders.
    /// </summary>
    public static Fake<T> Create() => (Fake<T>)(object)DispatchProxy.Create<T, Fake<T>>();

    /// <summary>
    /// The proxy itself typed as T, to pass into the code under test.
    /// </summary>
    public T Object => (T)(object)this;

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        var name = method!.Name;
        // Subscribing to an event arrives as add_Name, and the handler is stored under Name,
        // replacing any earlier one. For example, add_Closed is stored as Closed.
        if (name.StartsWith("add_") && args![0] is Delegate handler)
        {
            Events[name["add_".Length..]] = handler;
        }
        // Arguments are joined by their ToString, so an expected entry can be built by
        // interpolating the same object.
        Calls.Add(args is { Length: > 0 } ? $"{name}:{string.Join(",", args)}" : name);
        if (Answers.TryGetValue(name, out var answer))
        {
            // A configured answer wins and is returned uncast, so it must already fit the method's
            // return type.
            return answer();
        }
        if (method.ReturnType == typeof(Task))
        {
            return Task.CompletedTask;
        }
        // Other value types get their zero value from Activator; void and reference types get
        // null.
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
