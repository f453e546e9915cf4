using System.Threading.Tasks;

namespace Teltenix.Moss.Models
{

    /// <summary>
    /// Delegate AsyncTaskDelegate
    /// </summary>
    public delegate Task AsyncTaskDelegate();

}
