/*
 * Supplies the app's version as a string and its build as an integer.
 */
namespace Teltenix.Moss.Services
{
    public interface IAppVersion
    {
        string GetVersion();
        int GetBuild();
    }
}
