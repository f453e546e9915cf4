using System;
using System.IO;
using System.Threading.Tasks;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Droid.Services.FileService))]
namespace Teltenix.Moss.Droid.Services
{
    /// <summary>
    /// The app keeps its data in its private files folder, the pictures in its "Captures"
    /// subfolder (where PatientService deletes them), and writes exports to shared storage.
    /// </summary>
    public class FileService : IFileService
    {
        /// <summary>
        /// Writes to shared storage so the file can be taken over USB; false when it cannot be written.
        /// </summary>
        public async Task<bool> SaveFileTxt(string filename, string text, string subfolder = null)
        {
            try
            {
                var folder = await GetbaseFolderPath(false);
                if (!string.IsNullOrEmpty(subfolder))
                    folder = Path.Combine(folder, subfolder);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, filename), text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<bool> fileexist(string path)
        {
            return Task.FromResult(File.Exists(path));
        }

        public Task<bool> Directoryexist(string path)
        {
            return Task.FromResult(Directory.Exists(path));
        }

        /// <summary>
        /// The file's bytes in Base64, or null when there is no such file.
        /// </summary>
        public Task<string> Media2string(string path)
        {
            if (!File.Exists(path))
                return Task.FromResult<string>(null);
            return Task.FromResult(Convert.ToBase64String(File.ReadAllBytes(path)));
        }

        /// <summary>
        /// local: the app's private folder; otherwise shared (external) storage.
        /// </summary>
        public Task<string> GetbaseFolderPath(bool local = true)
        {
            if (local)
                return Task.FromResult(Android.App.Application.Context.FilesDir.AbsolutePath);
            return Task.FromResult(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
        }

        public async Task<string> GetIllustrationsFolderPath()
        {
            var folder = Path.Combine(await GetbaseFolderPath(true), StorageNameConst.Captures);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
