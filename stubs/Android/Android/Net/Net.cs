// Stands in for android.net Uri, ConnectivityManager and NetworkInfo; the Wi-Fi network's state comes from the host settings (see WifiManager).
using Android.Net.Wifi;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString);
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        private sealed class StringUri : Uri
        {
            private readonly string _value;

            public StringUri(string value)
            {
                _value = value;
            }

            public override string ToString()
            {
                return _value;
            }
        }
    }

    public enum ConnectivityType
    {
        Wifi = 1,
    }

    public sealed class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager()
        {
        }

        /// <summary>
        /// Wi-Fi is connected while the radio is on and joined to a network (WifiManager);
        /// the stand-in device has no mobile data.
        /// </summary>
        public NetworkInfo GetNetworkInfo(ConnectivityType networkType)
        {
            return new NetworkInfo(networkType == ConnectivityType.Wifi && WifiManager.IsJoined);
        }
    }

    public sealed class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }
}
