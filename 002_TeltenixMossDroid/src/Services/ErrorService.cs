/*
 * Registered through the Dependency attribute, it writes each error to the console with an
 * "[error] " prefix.
 */
using System;
using Teltenix.Moss.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Droid.Services.ErrorService))]
namespace Teltenix.Moss.Droid.Services
{
    /// <summary>
    /// Writes errors to the device log.
    /// </summary>
    public class ErrorService : IErrorService
    {
        public void HandleException(string message)
        {
            Console.WriteLine("[error] " + message);
        }

        public void HandleException(Exception ex)
        {
            // The concatenation uses the exception's ToString, which includes its type, message
            // and stack trace.
            Console.WriteLine("[error] " + ex);
        }
    }
}
