// Stand-in for the Xam.Plugin.Connectivity package (not served here): the members the app calls.
// CrossConnectivity.Current reports network changes through ConnectivityChanged; the platform feeds it
// through ConnectivityImplementation.OnConnectivityChanged.
using System;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityImplementation
    {
        /// <summary>Whether a network is connected; at start, whether this machine has a network up.</summary>
        public bool IsConnected { get; private set; } = NetworkInterface.GetIsNetworkAvailable();

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// The seam the platform (the Android Wi-Fi stand-in) calls when the network changes (Wi-Fi joined,
        /// left or switched), as the real plugin's Android side does on the system's connectivity broadcasts.
        /// It stores the new state and raises ConnectivityChanged on the calling thread, even when the state
        /// is unchanged (a switch from one Wi-Fi network to another is still a change).
        /// </summary>
        public void OnConnectivityChanged(bool isConnected)
        {
            IsConnected = isConnected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = isConnected });
        }
    }
}
