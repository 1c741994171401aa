/*
 * Tests the troubleshooting service against a real temporary folder, with fakes that record what
 * the page was sent, which message boxes were shown and which folders were opened. The save dialog
 * fake returns whatever path it holds, and a null path stands for a cancelled dialog. Log
 * downloads are checked for which files reach the zip, for the empty case and for a cancel.
 * Crash-dump opening and web log name reduction are also covered.
 */
using System.IO.Compression;
using System.Text.Json;
using Valnonia.Messaging.Core.Api.Handlers;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using Valnonia.Messaging.Core.Services;

namespace Valnonia.Messaging.Core.Tests;

public sealed class TroubleshootingTests : IDisposable
{
    private readonly TempDir temp = new();
    private readonly DiskFileSystem disk = new();
    private readonly MessageBoxes messages = new();
    private readonly RecordingPage page = new();
    private readonly SaveDialog dialog = new();
    private readonly string logs;
    private readonly string dumps;
    private readonly TroubleshootingService service;

    public TroubleshootingTests()
    {
        logs = Path.Combine(temp.Path, "Logs");
        dumps = Path.Combine(temp.Path, "CrashDumps");
        // The zip goes into an "out" subfolder, so that folder must exist before the service
        // writes to it.
        dialog.Path = Path.Combine(temp.Path, "out", "logs.zip");
        Directory.CreateDirectory(Path.GetDirectoryName(dialog.Path)!);
        service = new TroubleshootingService(new AppHost(), disk, dialog, messages, page, logs, dumps);
    }

    public void Dispose() => temp.Dispose();

    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;

    [Fact]
    public async Task DownloadLogsZipsNativeAndWebLogsAndOpensTheFolder()
    {
        // Only the top-level file named like log-*.txt is expected in the zip; other.txt and the
        // file under old/ must stay out, as the entry list asserted below shows.
        temp.File("Logs/log-20260101.txt", "native");
        temp.File("Logs/other.txt");
        temp.File("Logs/old/log-20250101.txt");
        // Registering the "web" retriever makes the service ask the page for logs with a single
        // collect-logs post.
        await new RegisterLogRetrieverHandler(service).HandleAsync(Json("{\"logName\":\"web\"}"), page);
        // The page answers collect-logs with send-logs.
        page.OnPost = _ => new SendLogsHandler(service).HandleAsync(
            Json("{\"logName\":\"web\",\"logFiles\":[{\"filename\":\"../../evil/app?.log\",\"contents\":\"from page\"}]}"), page);

        await service.DownloadLogsAsync();

        Assert.Equal("{\"type\":\"collect-logs\"}", Assert.Single(page.Posted));
        using var zip = ZipFile.OpenRead(dialog.Path!);
        Assert.Equal(new[] { "app_.log", "log-20260101.txt" }, zip.Entries.Select(e => e.FullName).Order());
        // After a successful save, the folder holding the zip is opened.
        Assert.Equal(new[] { Path.GetDirectoryName(dialog.Path) }, disk.Opened);
        Assert.Empty(messages.Shown);
    }

    [Fact]
    public async Task NothingToZipTellsTheUser()
    {
        // No log files exist and no retriever is registered, so there is nothing to zip.
        await service.DownloadLogsAsync();

        Assert.False(File.Exists(dialog.Path));
        Assert.Equal((Strings.Troubleshooting_NoLogsFound_Message, Strings.Troubleshooting_DownloadLogs_Title), Assert.Single(messages.Shown));
        Assert.Empty(disk.Opened);
    }

    [Fact]
    public async Task CancelledSaveDialogDoesNothing()
    {
        temp.File("Logs/log-1.txt");
        dialog.Path = null;

        await service.DownloadLogsAsync();

        Assert.Empty(page.Posted);
        Assert.Empty(messages.Shown);
        Assert.Empty(disk.Opened);
    }

    [Fact]
    public void CrashDumpsFolderOpensWhenItHoldsDumps()
    {
        temp.File("CrashDumps/app.dmp");

        service.OpenCrashDumpsFolder();

        Assert.Equal(new[] { dumps }, disk.Opened);
        Assert.Empty(messages.Shown);
    }

    [Fact]
    public void NoCrashDumpsNamesTheFolder()
    {
        Directory.CreateDirectory(dumps);

        service.OpenCrashDumpsFolder();

        var (message, title) = Assert.Single(messages.Shown);
        Assert.Contains(dumps, message);
        // The folder path must be filled into the message, not left as a raw format placeholder.
        Assert.DoesNotContain("{0}", message);
        Assert.Equal(Strings.Common_Info_Title, title);
        Assert.Empty(disk.Opened);
    }

    [Theory]
    [InlineData("...", "invalid_filename_")]
    [InlineData(" ", "invalid_filename_")]
    public void WebLogNamesAreReducedToSafeFileNames(string name, string expectedStart)
    {
        // Only the prefix is checked, so any suffix the service appends may vary.
        Assert.StartsWith(expectedStart, service.SanitizeFilename(name));
    }

    /// <summary>
    /// The same object serves as factory and dialog, so setting Path controls what every dialog the
    /// service creates returns.
    /// </summary>
    private sealed class SaveDialog : ISaveFileDialogServiceFactory, ISaveFileDialogService
    {
        public string? Path;
        public ISaveFileDialogService Create() => this;
        public Task<string?> ShowDialogAsync(string defaultFileName, string filter) => Task.FromResult(Path);
    }
}
