using System.Linq;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Teltenix.Moss.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Droid.Services.ConnectivityService))]
namespace Teltenix.Moss.Droid.Services
{
    /// <summary>
    /// Wi-Fi through the WifiManager. Android keeps network names in quotes ("name"); GetSSID(false)
    /// returns them that way and ForceChoiceSSID accepts either form.
    /// </summary>
    public class ConnectivityService : IConnectivityService
    {
        WifiManager Wifi
        {
            get { return (WifiManager)Application.Context.GetSystemService(Context.WifiService); }
        }

        /// <summary>
        /// "" when no network is connected; filtretexte removes the quotes.
        /// </summary>
        public string GetSSID(bool filtretexte = false)
        {
            var ssid = Wifi.ConnectionInfo.SSID;
            if (ssid == null || ssid == "<unknown ssid>")
                return "";
            if (filtretexte)
                ssid = ssid.Replace("\"", "");
            return ssid;
        }

        /// <summary>
        /// Joins a saved network; false when it is not saved or cannot be joined.
        /// </summary>
        public bool ForceChoiceSSID(string leSSID, bool protectedwifi = false)
        {
            var config = Wifi.ConfiguredNetworks.FirstOrDefault(c => c.Ssid == leSSID || c.Ssid == "\"" + leSSID + "\"");
            if (config == null)
                return false;
            return Wifi.EnableNetwork(config.NetworkId, true);
        }

        /// <summary>
        /// Opens the system Wi-Fi settings, where the user picks a network.
        /// </summary>
        public void OpenWifiManager()
        {
            ((Activity)Xamarin.Forms.Forms.Context).StartActivity(new Intent(Android.Provider.Settings.ActionWifiSettings));
        }

        public void DisableWifi()
        {
            Wifi.SetWifiEnabled(false);
        }
    }
}
