// Stand-in for the Android platform: Android.Net (URIs, and connectivity that reports this machine's network).
using System.Linq;
using System.Net.NetworkInformation;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public string SchemeSpecificPart => text.Contains(':') ? text.Substring(text.IndexOf(':') + 1) : text;
        public override string ToString() => text;
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1,
        Bluetooth = 2,
        Ethernet = 3,
        Vpn = 4
    }

    public sealed class Network : Java.Lang.Object
    {
        internal readonly NetworkInterface Interface;

        internal Network(NetworkInterface nic)
        {
            Interface = nic;
        }

        public override string ToString() => Interface.Name;
    }

    public sealed class NetworkCapabilities : Java.Lang.Object
    {
        private readonly TransportType transport;

        internal NetworkCapabilities(TransportType transport)
        {
            this.transport = transport;
        }

        /// <summary>
        /// Holds exactly one transport, while Android capabilities may report several at once.
        /// </summary>
        public bool HasTransport(TransportType type) => type == transport;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public Network ActiveNetwork
        {
            get
            {
                if (App.AppHost.Offline)
                    return null;
                var up = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback).ToList();
                var nic = up.FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback) ?? up.FirstOrDefault();
                return nic == null ? null : new Network(nic);
            }
        }

        public NetworkCapabilities GetNetworkCapabilities(Network network)
        {
            if (network == null || App.AppHost.Offline)
                return null;
            var type = network.Interface.NetworkInterfaceType;
            // Only Wifi, Cellular or Ethernet can come back: every other interface type counts as
            // Ethernet, so Bluetooth and Vpn never appear, unlike on Android.
            return new NetworkCapabilities(type == NetworkInterfaceType.Wireless80211 ? TransportType.Wifi : type == NetworkInterfaceType.Wwanpp || type == NetworkInterfaceType.Wwanpp2 ? TransportType.Cellular : TransportType.Ethernet);
        }
    }
}
