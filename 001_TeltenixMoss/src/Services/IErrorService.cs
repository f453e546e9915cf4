/*
 * Handles errors given either as a plain message or as an exception.
 */
namespace Teltenix.Moss.Services
{
    public interface IErrorService
    {
        void HandleException(string message);
        void HandleException(System.Exception ex);
    }
}
