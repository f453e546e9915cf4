/*
 * A single asynchronous Open call that yields a boolean result.
 */
using System.Threading.Tasks;

namespace Teltenix.Moss.Services
{
    public interface IWifiService
    {
        Task<bool> Open();
    }
}
