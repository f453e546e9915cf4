namespace Teltenix.Moss.Services
{
    /// <summary>
    ///     Interface IConnectivityService
    /// </summary>
    public interface IConnectivityService
    {
        /// <summary>
        ///     Gets the ssid.
        /// </summary>
        /// <param name="filtretexte">if set to <c>true</c> [filtretexte].</param>
        /// <returns>System.String.</returns>
        string GetSSID(bool filtretexte = false);

        /// <summary>
        ///     Forces the choice ssid.
        /// </summary>
        /// <param name="leSSID">The le ssid.</param>
        /// <param name="protectedwifi">if set to <c>true</c> [protectedwifi].</param>
        /// <returns>System.Boolean.</returns>
        bool ForceChoiceSSID(string leSSID, bool protectedwifi = false);

        /// <summary>
        ///     Opens the wifi manager.
        /// </summary>
        void OpenWifiManager();

        /// <summary>
        ///     Disables the wifi.
        /// </summary>
        void DisableWifi();
    }
}
