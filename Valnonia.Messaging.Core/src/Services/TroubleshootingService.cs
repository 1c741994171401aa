/*
 * Gathers diagnostics for the user: it exports native log files and logs reported by web
 * components into a ZIP at a path the user picks, and it opens the crash dump folder. Web log
 * collection works as a handshake. Names registered through RegisterWebLogRetriever say which logs
 * are expected. DownloadLogsAsync clears earlier results, posts a collect request and waits.
 * AddWebLogs ends that wait once every registered name has reported. The received list is only
 * read or changed under its own lock.
 */
using System.Globalization;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;

namespace Valnonia.Messaging.Core.Services;

public class TroubleshootingService : ITroubleshootingService
{
    private readonly IAppHost appHost;
    private readonly IFileSystemService fileSystemService;
    private readonly ISaveFileDialogServiceFactory saveFileDialogFactory;
    private readonly IMessageBoxService messageBoxService;
    private readonly IWebMessageService webMessageService;

    private readonly string logDirectory;
    private readonly string crashDumpsDirectory;

    private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext<TroubleshootingService>();
    /// <summary>
    /// Names of the web logs each export waits for; an empty name or an exact repeat is never
    /// added, while matching against arriving logs ignores case.
    /// </summary>
    private readonly List<string> webLogRetrieverNames = new List<string>();
    /// <summary>
    /// Logs received for the current export; the list also serves as the lock for the completion
    /// check in AddWebLogs.
    /// </summary>
    private readonly List<ITroubleshootingService.WebLogs> receivedWebLogs = new ();
    /// <summary>
    /// How long an export waits, 10 seconds, for all registered web logs before writing whatever
    /// has arrived.
    /// </summary>
    private readonly int webLogCollectionTimeoutMs = 10000;
    /// <summary>
    /// Replaced for each export that has registered names and null until the first one, so logs
    /// arriving before any export are only stored.
    /// </summary>
    private TaskCompletionSource<bool>? webLogCollectionTcs;

    /// <summary>
    /// Uses the default log folder, resolves the crash dump folder from the package state, then
    /// chains to the internal constructor, which assigns every field.
    /// </summary>
    public TroubleshootingService(
        IAppHost appHost,
        IFileSystemService fileSystemService,
        ISaveFileDialogServiceFactory saveFileDialogFactory,
        IMessageBoxService messageBoxService,
        IWebMessageService webMessageService,
        IPackageService? packageService = null)
        : this(appHost, fileSystemService, saveFileDialogFactory, messageBoxService, webMessageService, AppConstants.Files.Logs, GetCrashDumpsDirectory(packageService))
    {
    }

    /// <summary>
    /// Returns a folder under the package's local cache when the app is packaged and that path is
    /// non-empty; otherwise, or when reading the path throws, it falls back to the default crash
    /// dump constant.
    /// </summary>
    private static string GetCrashDumpsDirectory(IPackageService? packageService)
    {
        if (packageService != null && packageService.IsPackaged)
        {
            try
            {
                var localCachePath = packageService.LocalCachePath;
                if (!string.IsNullOrEmpty(localCachePath))
                {
                    return System.IO.Path.Combine(localCachePath, "Local", "Valnonia Messaging", "CrashDumps");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so construction still succeeds with the
                // fallback folder.
                Logger.Warning(ex, "Failed to check packaged local cache folder path despite IsPackaged being true.");
            }
        }

        return AppConstants.Files.CrashDumps;
    }

    // Additional internal constructor for unit testing
    internal TroubleshootingService(
        IAppHost appHost,
        IFileSystemService fileSystemService,
        ISaveFileDialogServiceFactory saveFileDialogFactory,
        IMessageBoxService messageBoxService,
        IWebMessageService webMessageService,
        string logDirectory,
        string crashDumpsDirectory)
    {
        this.appHost = appHost;
        this.fileSystemService = fileSystemService;
        this.saveFileDialogFactory = saveFileDialogFactory;
        this.messageBoxService = messageBoxService;
        this.webMessageService = webMessageService;
        this.logDirectory = logDirectory;
        this.crashDumpsDirectory = crashDumpsDirectory;
    }

    /// <summary>
    /// Does nothing for a null, empty or already registered name; the check is case-sensitive, so
    /// names that differ only in case are both kept.
    /// </summary>
    public void RegisterWebLogRetriever(string logName)
    {
        if (!string.IsNullOrEmpty(logName) && !this.webLogRetrieverNames.Contains(logName))
        {
            Logger.Information("Registered web log retriever: {LogName}", logName);
            this.webLogRetrieverNames.Add(logName);
        }
    }

    public void AddWebLogs(ITroubleshootingService.WebLogs logs)
    {
        if (logs == null)
        {
            Logger.Warning("AddWebLogs called with null logs.");
            return;
        }

        Logger.Information("Received web logs for: {LogName}. File count: {Count}", logs.LogName, logs.LogFiles?.Length ?? 0);

        lock (this.receivedWebLogs)
        {
            this.receivedWebLogs.Add(logs);

            // Check if all expected logs are present
            bool allReceived = this.webLogRetrieverNames.All(name =>
                this.receivedWebLogs.Any(rl => rl.LogName.Equals(name, StringComparison.OrdinalIgnoreCase)));

            // Example: with "a" and "b" registered, the arrival of "a" leaves the check false;
            // when "B" arrives, every name has a match ignoring case and the wait ends. With
            // nothing registered, All is true on every call.
            if (allReceived)
            {
                Logger.Information("All {Count} expected web logs have been received.", this.webLogRetrieverNames.Count);
                // Null-conditional because no export may have started; TrySetResult does not throw
                // on an already completed source, so logs arriving after the wait ended are just
                // stored.
                this.webLogCollectionTcs?.TrySetResult(true);
            }
        }
    }

    /// <summary>
    /// Asks for a target path, collects native and web logs into a fresh temp folder, zips it to
    /// that path, then opens the containing folder. A cancelled dialog, giving a null or empty
    /// path, ends the method with no work. Failures after the path is chosen are logged and shown
    /// in a message box.
    /// </summary>
    public async Task DownloadLogsAsync()
    {
        var saveFileDialogService = this.saveFileDialogFactory.Create();

        // Get default file name and log path
        var defaultFileName = $"SDA_Logs_{DateTime.Now:yyyyMMdd_HHmmss}.zip";
        var filter = "Zip files (*.zip)|*.zip|All files (*.*)|*.*";

        var filePath = await saveFileDialogService.ShowDialogAsync(defaultFileName, filter);

        if (!string.IsNullOrEmpty(filePath))
        {
            string? tempLogDirectory = null;
            try
            {
                // 1. Clear old web logs and start new collection
                lock (this.receivedWebLogs)
                {
                    this.receivedWebLogs.Clear();
                }

                if (this.webLogRetrieverNames.Count > 0 && this.webMessageService != null)
                {
                    Logger.Information("Triggering collection of {Count} web logs.", this.webLogRetrieverNames.Count);
                    // A new source per export, created before posting so that a reply arriving
                    // quickly already has something to complete.
                    this.webLogCollectionTcs = new TaskCompletionSource<bool>();

                    // Trigger via WebMessageService (to receive callback)
                    this.webMessageService.PostMessage(new WebMessageModels.TriggerCollectLogsWebViewMessage("collect-logs"));

                    // Wait for callback or timeout
                    var completedTask = await Task.WhenAny(this.webLogCollectionTcs.Task, Task.Delay(this.webLogCollectionTimeoutMs));
                    // The export continues whether all logs arrived or the timeout won; after a
                    // timeout only the logs received so far are written.
                    if (completedTask != this.webLogCollectionTcs.Task)
                    {
                        Logger.Warning("Timed out waiting for all web logs to be received. Proceeding with available logs.");
                    }
                }

                // 2. Create temporary directory to aggregate logs
                tempLogDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"SDA_Logs_{Guid.NewGuid()}");
                this.fileSystemService.CreateDirectory(tempLogDirectory);

                // 3. Copy native logs if they exist
                if (this.fileSystemService.DirectoryExists(this.logDirectory))
                {
                    // Only files matching "log-*.txt" are copied, each under its own file name in
                    // the temp folder.
                    var nativeLogFiles = this.fileSystemService.GetFiles(this.logDirectory, "log-*.txt", false);
                    foreach (var logFile in nativeLogFiles)
                    {
                        var fileName = System.IO.Path.GetFileName(logFile);
                        var destPath = System.IO.Path.Combine(tempLogDirectory, fileName);
                        this.fileSystemService.CopyFile(logFile, destPath, true);
                    }
                }
                else
                {
                    Logger.Information("Native log directory not found at {LogDirectory}. Skipping native logs.", this.logDirectory);
                }

                // 4. Write web logs
                await WriteWebLogsToDirectoryAsync(tempLogDirectory);

                // 5. Create the ZIP file only if there are files to zip
                var filesToZip = this.fileSystemService.GetFiles(tempLogDirectory, "*", true);
                // Listing the temp folder checks native and web output in one place; if both
                // sources produced nothing, the user is told and no ZIP is written.
                if (filesToZip.Any())
                {
                    this.fileSystemService.CreateZipFromDirectory(
                        tempLogDirectory,
                        filePath);

                    Logger.Information("Logs successfully exported to {LogPath}", filePath);
                }
                else
                {
                    Logger.Warning("No logs collected (native or web). Aborting ZIP creation.");
                    this.messageBoxService.Show(
                        Resources.Strings.Troubleshooting_NoLogsFound_Message,
                        Resources.Strings.Troubleshooting_DownloadLogs_Title,
                        MessageBoxButton.Ok,
                        MessageBoxIcon.Information);
                    // An exception before this removal or the one after zipping removes the temp
                    // folder in the catch below.
                    this.fileSystemService.DeleteDirectory(tempLogDirectory, true);
                    return;
                }

                // 6. Cleanup temporary directory
                this.fileSystemService.DeleteDirectory(tempLogDirectory, true);

                // Open downloads folder
                var directory = System.IO.Path.GetDirectoryName(filePath);
                // GetDirectoryName can return null or empty for a path with no directory part, so
                // the folder is opened only when there is one.
                if (!string.IsNullOrEmpty(directory))
                {
                    this.fileSystemService.StartProcess(directory, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to create log archive.");
                this.messageBoxService.Show(
                    string.Format(CultureInfo.CurrentCulture, Resources.Strings.Troubleshooting_LogArchiveError_Format, ex.Message),
                    Resources.Strings.Common_Error_Title,
                    MessageBoxButton.Ok,
                    MessageBoxIcon.Error);

                try
                {
                    // A null path means the failure came before the temp path was built; the
                    // existence check covers a failure while creating the folder.
                    if (tempLogDirectory != null && this.fileSystemService.DirectoryExists(tempLogDirectory))
                    {
                        this.fileSystemService.DeleteDirectory(tempLogDirectory, true);
                    }
                }
                catch (Exception cleanupEx)
                {
                    // A failed cleanup is only logged, so the error the user already saw stays the
                    // only message.
                    Logger.Warning(cleanupEx, "Failed to remove temporary log folder {TempLogDirectory}.", tempLogDirectory);
                }
            }
        }
    }

    /// <summary>
    /// Opens the first candidate folder that holds files; if opening it throws, the error is logged
    /// and neither another candidate nor a message follows. When no candidate has files, the
    /// message names the primary folder even if the default one was also checked.
    /// </summary>
    public void OpenCrashDumpsFolder()
    {
        var candidateFolders = new List<string> { this.crashDumpsDirectory };

        // Also check the classic default folder in case the packaged path resolution
        // differs from where the dumps were actually written.
        if (this.crashDumpsDirectory != AppConstants.Files.CrashDumps)
        {
            candidateFolders.Add(AppConstants.Files.CrashDumps);
        }

        foreach (var crashDumpsPath in candidateFolders)
        {
            if (!this.DirectoryContainsFiles(crashDumpsPath))
            {
                Logger.Information("Crash dumps directory {Path} is empty or does not exist.", crashDumpsPath);
                continue;
            }

            Logger.Information("Opening crash dumps folder at {CrashDumpsPath}", crashDumpsPath);
            try
            {
                this.fileSystemService.StartProcess(crashDumpsPath, true);
                return;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to open crash dumps folder at {CrashDumpsPath}.", crashDumpsPath);
                return;
            }
        }

        Logger.Information("No crash dumps found in any known location. Notifying the user.");
        this.messageBoxService.Show(
            string.Format(CultureInfo.CurrentCulture, Resources.Strings.Troubleshooting_NoCrashDumps_Format, this.crashDumpsDirectory),
            Resources.Strings.Common_Info_Title,
            MessageBoxButton.Ok,
            MessageBoxIcon.Information);
    }

    /// <summary>
    /// True only when the folder exists and its listing has at least one entry; any exception
    /// during the check is logged and counts as no files.
    /// </summary>
    private bool DirectoryContainsFiles(string directory)
    {
        try
        {
            if (!this.fileSystemService.DirectoryExists(directory))
            {
                return false;
            }

            var files = this.fileSystemService.GetFiles(directory, "*", false);
            return files is not null && files.Any();
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to check for files in crash dumps directory: {Path}", directory);
            return false;
        }
    }

    /// <summary>
    /// Reduces a name from a web log to a plain file name for the export folder. Example:
    /// "logs/app?.txt" becomes "app?.txt" after GetFileName, splits into "app" and ".txt", and
    /// joins as "app_.txt". "a**b." gives "a_b" because empty pieces are dropped and trailing dots
    /// are trimmed.
    /// </summary>
    public string SanitizeFilename(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            return $"invalid_filename_{Guid.NewGuid()}.log";
        }

        // Get the filename without any directory paths to prevent path traversal
        var sanitized = System.IO.Path.GetFileName(filename);

        // Remove invalid file name characters
        var invalidChars = new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' };
        var parts = sanitized.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries);
        var cleanFilename = string.Join("_", parts).TrimEnd('.');

        if (!string.IsNullOrWhiteSpace(cleanFilename))
        {
            return cleanFilename;
        }

        // Reached when nothing is left, for example "..." trims to empty; the GUID keeps such
        // fallback names from colliding.
        return $"invalid_filename_{Guid.NewGuid()}.log";
    }

    /// <summary>
    /// Writes each received file's text into the folder under its sanitized name; collections with
    /// null LogFiles are skipped.
    /// </summary>
    private async Task WriteWebLogsToDirectoryAsync(string directoryPath)
    {
        List<ITroubleshootingService.WebLogs> logsToProcess;
        lock (this.receivedWebLogs)
        {
            // Copying under the lock lets AddWebLogs keep adding while the slower file writes run
            // outside it.
            logsToProcess = [.. this.receivedWebLogs];
        }

        if (logsToProcess.Count == 0)
        {
            Logger.Information("No web logs to write.");
            return;
        }

        Logger.Information("Writing {Count} received web log collections to temporary directory.", logsToProcess.Count);

        foreach (var logCollection in logsToProcess)
        {
            if (logCollection.LogFiles != null)
            {
                foreach (var file in logCollection.LogFiles)
                {
                    // Two files whose names sanitize alike resolve to the same path in the folder.
                    var safeFilename = this.SanitizeFilename(file.Filename);
                    var filePath = System.IO.Path.Combine(directoryPath, safeFilename);
                    await this.fileSystemService.WriteAllTextAsync(filePath, file.Contents);
                }
            }
        }
    }
}
