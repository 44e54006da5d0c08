/*
 * Gives the shared Forms code Wi-Fi access on Android through a WifiManager fetched anew from the
 * application context for each call. Connect checks the scan list, adds and enables the network,
 * then reads the connection back; the UWP-named methods run the same synchronous calls on a pool
 * thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net.Wifi;

[assembly: Xamarin.Forms.Dependency(typeof(Mitemex.Droid.WifiMethods))]

namespace Mitemex.Droid
{
    public class WifiMethods : iWifi
    {
        WifiManager Manager
        {
            get { return (WifiManager)Application.Context.GetSystemService(Context.WifiService); }
        }

        //Nome della rete a cui è connesso il telefono, come lo dà Android
        public string Wifi()
        {
            return Manager.ConnectionInfo.SSID;
        }

        //retvalue 1 connesso ; 0 rete non trovata ; -1 non associato (password errata)
        public int Connect(string ssid, string password)
        {
            if (!Manager.ScanResults.Any(x => x.Ssid == ssid))
                return 0;
            // Android expects both the SSID and the key inside double quotes, and reports a
            // connected SSID quoted the same way, which the comparison below relies on.
            WifiConfiguration config = new WifiConfiguration { Ssid = "\"" + ssid + "\"", PreSharedKey = "\"" + password + "\"" };
            int netId = Manager.AddNetwork(config);
            Manager.Disconnect();
            Manager.EnableNetwork(netId, true);
            Manager.Reconnect();
            // Read back at once after Reconnect: 1 only when the reported SSID equals the quoted
            // name.
            return Manager.ConnectionInfo.SSID == config.Ssid ? 1 : -1;
        }

        public Task<int> ConnectUWP(string ssid, string password)
        {
            return Task.Run(() => Connect(ssid, password));
        }

        public bool CheckNetwork()
        {
            return Manager.ConnectionInfo.NetworkId != -1;
        }

        public bool Disconnect()
        {
            return Manager.Disconnect();
        }

        public void Reconnect()
        {
            Manager.Reconnect();
        }

        public List<string> GetWifiNetworks()
        {
            return Manager.ScanResults.Select(x => x.Ssid).ToList();
        }

        public Task<List<string>> GetWifiNetworksUWP()
        {
            return Task.Run(() => GetWifiNetworks());
        }
    }
}
