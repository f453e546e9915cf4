// Stand-in for Android.Net.Wifi (Mono.Android, not served): the Wi-Fi of the device, i.e. AndroidHost's networks in
// range (MOSS_WIFI_NETWORKS, also the saved networks) and the connected one (MOSS_WIFI_CONNECTED).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Android.Net.Wifi
{
    public class WifiInfo
    {
        /// <summary>The connected network's name in quotes, "&lt;unknown ssid&gt;" when none (as Android reports).</summary>
        public string SSID { get; internal set; }
        public int NetworkId { get; internal set; }
    }

    public class WifiConfiguration
    {
        /// <summary>The network's name in quotes, as Android keeps it.</summary>
        public string Ssid { get; set; }
        public int NetworkId { get; set; }
    }

    public class WifiManager
    {
        public bool IsWifiEnabled => AndroidHost.WifiEnabled;

        public WifiInfo ConnectionInfo => AndroidHost.WifiConnected == ""
            ? new WifiInfo { SSID = "<unknown ssid>", NetworkId = -1 }
            : new WifiInfo { SSID = Quote(AndroidHost.WifiConnected), NetworkId = AndroidHost.WifiNetworks.IndexOf(AndroidHost.WifiConnected) };

        public IList<WifiConfiguration> ConfiguredNetworks =>
            AndroidHost.WifiNetworks.Select((n, i) => new WifiConfiguration { Ssid = Quote(n), NetworkId = i }).ToList();

        /// <summary>Enables a saved network; with attemptConnect the device starts joining it and, as on Android, the
        /// call returns before the network is joined (on the main thread, half a second later).</summary>
        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            if (netId < 0 || netId >= AndroidHost.WifiNetworks.Count)
                return false;
            var ssid = AndroidHost.WifiNetworks[netId];
            if (attemptConnect)
                AndroidHost.PostDelayed(() => AndroidHost.JoinWifi(ssid), TimeSpan.FromMilliseconds(500));
            return true;
        }

        public bool Disconnect()
        {
            AndroidHost.DropWifi();
            return true;
        }

        public bool SetWifiEnabled(bool enabled)
        {
            AndroidHost.SetWifiEnabled(enabled);
            return true;
        }

        static string Quote(string ssid) => "\"" + ssid + "\"";
    }
}
