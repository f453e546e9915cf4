using System.Threading.Tasks;

namespace Teltenix.Moss.Models
{

    /// <summary>
    /// Delegate AyncTaskDelegate
    /// </summary>
    public delegate Task AyncTaskDelegate();

}
