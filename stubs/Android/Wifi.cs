// Stand-in for Android.Net.Wifi: the networks in range with their passwords (the phone brings them in range),
// the configured networks, and the association, which holds only with the network's right password.
using System.Collections.Generic;
using System.Linq;

namespace Android.Net.Wifi
{
    public class ScanResult
    {
        public string Ssid { get; internal set; }
    }

    public class WifiConfiguration
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
        public int NetworkId { get; internal set; } = -1;
    }

    public class WifiInfo
    {
        public string SSID { get; internal set; }
        public int NetworkId { get; internal set; }
    }

    public class WifiManager
    {
        internal static readonly WifiManager Instance = new WifiManager();

        readonly Dictionary<string, string> _inRange = new Dictionary<string, string>();
        readonly List<WifiConfiguration> _configured = new List<WifiConfiguration>();
        WifiConfiguration _connected;
        WifiConfiguration _last;

        /// <summary>A network comes in range (the phone's "wifi" command).</summary>
        public static void AddNetworkInRange(string ssid, string password)
        {
            lock (Instance)
                Instance._inRange[ssid] = password;
        }

        public IList<ScanResult> ScanResults
        {
            get { lock (this) return _inRange.Keys.Select(ssid => new ScanResult { Ssid = ssid }).ToList(); }
        }

        public WifiInfo ConnectionInfo
        {
            get
            {
                lock (this)
                    return _connected == null
                        ? new WifiInfo { SSID = "<unknown ssid>", NetworkId = -1 }
                        : new WifiInfo { SSID = _connected.Ssid, NetworkId = _connected.NetworkId };
            }
        }

        public int AddNetwork(WifiConfiguration config)
        {
            lock (this)
            {
                config.NetworkId = _configured.Count;
                _configured.Add(config);
                return config.NetworkId;
            }
        }

        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            lock (this)
            {
                if (netId < 0 || netId >= _configured.Count)
                    return false;
                _last = _configured[netId];
                if (attemptConnect)
                    Associate();
                return true;
            }
        }

        public bool Disconnect()
        {
            lock (this)
                _connected = null;
            return true;
        }

        public bool Reconnect()
        {
            lock (this)
                Associate();
            return true;
        }

        /// <summary>
        /// Association is immediate here, so ConnectionInfo shows the result at once; on Android,
        /// EnableNetwork and Reconnect only request it and the connection comes later.
        /// </summary>
        void Associate()
        {
            _connected = null;
            if (_last != null && _inRange.TryGetValue(Unquote(_last.Ssid), out string password) && Unquote(_last.PreSharedKey) == password)
                _connected = _last;
        }

        static string Unquote(string s) => s == null ? null : s.Trim('"');
    }
}
