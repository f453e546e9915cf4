using System.Threading.Tasks;

namespace Teltenix.Moss.Services
{
    /// <summary>
    /// Permission checks. Only storage is asynchronous; camera and microphone answer synchronously,
    /// true meaning granted.
    /// </summary>
    public interface IPermissionService
    {
        /// <summary>
        /// check if the application has the permission to use the device's camera
        /// </summary>
        /// <returns>true if ok, false if not</returns>
         bool Camerapermission();

        /// <summary>
        /// check if the application has the permission to read / write on the device
        /// </summary>
        /// <returns>true if ok, false if not</returns>
        Task<bool> StockagePermission();

        /// <summary>
        /// check if the application has the permission to use the device's microphone
        /// </summary>
        /// <returns>true if ok, false if not</returns>
        bool MicrophonePermission();
    }
}
