/*
 * Forwards file, directory, zip and process operations directly to the System.IO,
 * System.IO.Compression and System.Diagnostics APIs. It adds no retries, logging or error
 * handling, so their exceptions reach the caller. DeleteDirectory is the only method that checks
 * for existence first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services
{
    /// <summary>
    /// Provides concrete implementation that forwards calls to actual file system IO and process execution operations.
    /// </summary>
    public class FileSystemService : IFileSystemService
    {
        public async Task<string> ReadAllTextAsync(string path)
        {
            return await File.ReadAllTextAsync(path);
        }

        public async Task WriteAllTextAsync(string path, string contents)
        {
            await File.WriteAllTextAsync(path, contents);
        }

        public bool FileExists(string path) => File.Exists(path);

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        /// <summary>
        /// Returns a fully built array. With recursive set to true, subdirectories are searched as
        /// well.
        /// </summary>
        public IEnumerable<string> GetFiles(string path, string searchPattern, bool recursive)
        {
            return Directory.GetFiles(
                path,
                searchPattern,
                recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly
            );
        }

        /// <summary>
        /// When overwrite is false, an existing destination makes File.Copy throw.
        /// </summary>
        public void CopyFile(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            // A missing directory is a silent no-op. A non-recursive delete of a directory that is
            // not empty still throws.
            if (Directory.Exists(path))
                Directory.Delete(path, recursive);
        }

        public void CreateZipFromDirectory(string sourceDirectory, string destinationZipFile)
        {
            // ZipFile.CreateFromDirectory throws if the destination zip already exists.
            ZipFile.CreateFromDirectory(sourceDirectory, destinationZipFile);
        }

        /// <summary>
        /// The Process that Process.Start returns is dropped, so callers cannot wait for it or read
        /// its exit code. With useShellExecute set to true, a document or URL opens in its
        /// associated application.
        /// </summary>
        public void StartProcess(string fileName, bool useShellExecute)
        {
            Process.Start(new ProcessStartInfo { FileName = fileName, UseShellExecute = useShellExecute });
        }
    }
}
