/*
 * File-system and process operations behind an interface: writing text, creating, listing, copying
 * and deleting, zipping a directory, and starting a process. A save-file dialog service is created
 * through a factory.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IFileSystemService
    {
        Task WriteAllTextAsync(string path, string contents);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        /// <summary>
        /// recursive chooses whether subdirectories are searched as well.
        /// </summary>
        IEnumerable<string> GetFiles(string path, string searchPattern, bool recursive);
        void CopyFile(string source, string destination, bool overwrite);
        void DeleteDirectory(string path, bool recursive);
        void CreateZipFromDirectory(string sourceDirectory, string destinationZipFile);
        void StartProcess(string fileName, bool useShellExecute);
    }

    public interface ISaveFileDialogService
    {
        /// <summary>
        /// Returns the chosen path, or null when the user cancels.
        /// </summary>
        Task<string?> ShowDialogAsync(string defaultFileName, string filter);
    }

    public interface ISaveFileDialogServiceFactory
    {
        ISaveFileDialogService Create();
    }
}
