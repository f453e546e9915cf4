/*
 * Asynchronous file contract: save text into an optional subfolder, test whether files and
 * directories exist, read media as a string, and resolve folder paths.
 */
using System.Threading.Tasks;

namespace Teltenix.Moss.Services
{
    public interface IFileService
    {
        Task<bool> SaveFileTxt(string filename, string text, string subfolder = null);
        Task<bool> fileexist(string path);

        Task<bool> Directoryexist(string path);

        Task<string> Media2string(string path);

        Task<string> GetbaseFolderPath(bool local = true);

        Task<string> GetIllustrationsFolderPath();

    }

}
