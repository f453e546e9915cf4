/*
 * Platform hook whose only member closes the application; ViewExtended calls it on Android.
 */
namespace Teltenix.Moss.Services
{
    public interface IGeneralService
    {
        void CloseApp();
    }
}
