using System.Reflection;

namespace Valnonia.Messaging.Core.Services
{
    public static class AppConstants
    {
        /// <summary>
        /// Version of the running desktop app (the entry assembly).
        /// </summary>
        public static readonly string AppVersion =
            (Assembly.GetEntryAssembly() ?? typeof(AppConstants).Assembly).GetName().Version?.ToString() ?? "0.0.0.0";

        public static class Files
        {
            private static readonly string AppDataRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valnonia Messaging");

            /// <summary>
            /// Folder of the native log-*.txt files.
            /// </summary>
            public static readonly string Logs = Path.Combine(AppDataRoot, "Logs");

            /// <summary>
            /// Crash dump folder of an unpackaged install.
            /// </summary>
            public static readonly string CrashDumps = Path.Combine(AppDataRoot, "CrashDumps");
        }
    }
}
