/*
 * Declares log collection: web logs are registered by name and added as the page returns them, the
 * collected logs can be downloaded, and the crash dump folder can be opened.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    public interface ITroubleshootingService
    {
        void RegisterWebLogRetriever(string? logName);
        void AddWebLogs(WebLogs logs);
        Task DownloadLogsAsync();
        void OpenCrashDumpsFolder();

        /// <summary>
        /// Logs the page sends back after a collect-logs message.
        /// </summary>
        public class WebLogs
        {
            public string LogName { get; set; } = string.Empty;
            /// <summary>
            /// Null when the page's reply carries no file list.
            /// </summary>
            public WebLogFile[]? LogFiles { get; set; }
        }

        public class WebLogFile
        {
            public string Filename { get; set; } = string.Empty;
            public string Contents { get; set; } = string.Empty;
        }
    }
}
