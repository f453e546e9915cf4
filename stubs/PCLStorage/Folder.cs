// Stand-in for the PCLStorage package (not served here): a folder and a file of the file system, on System.IO.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Maps folders and files onto System.IO paths: each folder call joins the name to the folder's
    /// path with Path.Combine and runs its work through Task.Run, so a missing file comes back as a
    /// faulted task, not a direct throw; each file object only holds its path, and its reads,
    /// writes and deletes act on that path.
    /// </summary>
    public interface IFolder
    {
        string Path { get; }
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task WriteAllTextAsync(string contents);
        Task<string> ReadAllTextAsync();
        Task DeleteAsync();
    }

    class IOFolder : IFolder
    {
        public IOFolder(string path) { Path = path; }

        public string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            return Task.Run(() =>
            {
                var path = System.IO.Path.Combine(Path, desiredName);
                if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
                    Directory.Delete(path, true);
                Directory.CreateDirectory(path);
                return (IFolder)new IOFolder(path);
            });
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            return Task.Run(() =>
            {
                var path = System.IO.Path.Combine(Path, desiredName);
                if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path))
                    File.WriteAllBytes(path, new byte[0]);
                return (IFile)new IOFile(path);
            });
        }

        public Task<IFile> GetFileAsync(string name)
        {
            return Task.Run(() =>
            {
                var path = System.IO.Path.Combine(Path, name);
                if (!File.Exists(path))
                    throw new FileNotFoundException("File not found: " + path, path);
                return (IFile)new IOFile(path);
            });
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            return Task.Run(() =>
            {
                var path = System.IO.Path.Combine(Path, name);
                if (File.Exists(path))
                    return ExistenceCheckResult.FileExists;
                return Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound;
            });
        }
    }

    class IOFile : IFile
    {
        public IOFile(string path) { Path = path; }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            return Task.Run(() => (Stream)new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite));
        }

        public Task WriteAllTextAsync(string contents)
        {
            return Task.Run(() => File.WriteAllText(Path, contents));
        }

        public Task<string> ReadAllTextAsync()
        {
            return Task.Run(() => File.ReadAllText(Path));
        }

        public Task DeleteAsync()
        {
            return Task.Run(() =>
            {
                if (!File.Exists(Path))
                    throw new FileNotFoundException("File not found: " + Path, Path);
                File.Delete(Path);
            });
        }
    }
}
