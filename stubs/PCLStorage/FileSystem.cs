// Stand-in for the PCLStorage package (not served here): the members the app calls, on System.IO.
// LocalStorage is the app data folder: $MOSS_DATA_DIR when set (the Android stand-in maps the device
// storage there), else the user's local application data folder, as on a desktop.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { ReplaceExisting, OpenIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public enum FileAccess { ReadAndWrite }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }

        /// <summary>The folder at an absolute path, or null when no such folder exists.</summary>
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new IOFileSystem();
    }

    class IOFileSystem : IFileSystem
    {
        public IFolder LocalStorage
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("MOSS_DATA_DIR");
                if (string.IsNullOrEmpty(path))
                    path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                Directory.CreateDirectory(path);
                return new IOFolder(path);
            }
        }

        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            return Task.Run(() => Directory.Exists(path) ? new IOFolder(path) : (IFolder)null);
        }
    }
}
