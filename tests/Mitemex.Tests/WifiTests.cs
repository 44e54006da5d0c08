/*
 * Drives the network list and live measures pages on an offline Phone. Wifi commands set up two
 * networks, MITEMEX_01 and Casa, each with a password. The tests check the password prompts and
 * the error alerts. They also check how Hotspot.txt records passwords, how the Connect and Start
 * buttons follow the connection state, and that exiting leads to the system Wi-Fi settings.
 */
using System.IO;
using Xunit;

namespace Mitemex.Tests
{
    public class WifiTests
    {
        /// <summary>
        /// Returns an undisposed Phone already in Local mode; callers own it and wrap it in using.
        /// </summary>
        static Phone LiveMeasures(string folder = null)
        {
            var phone = new Phone(folder, offline: true);
            phone.Send("wifi MITEMEX_01 segreta", "wifi Casa casa1234", "tap Local mode");
            return phone;
        }

        [Fact]
        public void NetworkList_ConnectsAndSavesOrUpdatesThePassword()
        {
            string folder = Phone.NewFolder();
            // Hotspot.txt is seeded with a stale Casa password so the test can see a saved entry
            // overwritten rather than duplicated.
            File.WriteAllText(Path.Combine(folder, "Hotspot.txt"), "Casa;§;vecchia\n");
            using (Phone phone = LiveMeasures(folder))
            {
                Assert.StartsWith("== PageNetworkList ==", phone.Send("tap ConnectButton"));
                Assert.Contains("row 1: MITEMEX_01\nrow 2: Casa", phone.Send("tap Get wireless networks"));
                phone.Send("tap Connect", "type PasswordText segreta");
                // No row has been selected yet, so the attempt fails with a generic error and the
                // password panel closes.
                Assert.Contains("Alert: Error | Connection error | OK", phone.Send("tap Ok"));
                Assert.DoesNotContain("Button OkButton", phone.Send("answer OK"));
                Assert.DoesNotContain("the list is disabled", phone.Send("row 1"));
                // Selecting row 1 first makes Connect open the password panel, and Cancel closes
                // it again.
                Assert.Contains("Button OkButton [Ok]", phone.Send("tap Connect"));
                Assert.DoesNotContain("Button OkButton", phone.Send("tap Cancel"));
                phone.Send("tap Connect", "type PasswordText sbagliata");
                // A wrong password shows its own error but keeps the panel open for a retry.
                Assert.Contains("Alert: Error | The password is not correct | OK", phone.Send("tap Ok"));
                Assert.Contains("Button OkButton [Ok]", phone.Send("answer OK"));
                phone.Send("type PasswordText segreta");
                Assert.StartsWith("== PageLiveMeasures ==", phone.Send("tap Ok"));
                // The new network is appended after the existing line, and the Casa entry is left
                // untouched.
                Assert.Equal("Casa;§;vecchia\nMITEMEX_01;§;segreta\n", File.ReadAllText(phone.File("Hotspot.txt")));
                phone.Send("tap Exit", "answer No");
                // Reconnecting to MITEMEX_01 reaches live measures without a prompt, while Casa,
                // with its stale saved password, still shows the panel.
                Assert.StartsWith("== PageLiveMeasures ==", phone.Send("tap Connect"));
                phone.Send("tap Exit", "answer No", "row 2");
                Assert.Contains("Button OkButton [Ok]", phone.Send("tap Connect"));
                phone.Send("type PasswordText casa1234");
                Assert.StartsWith("== PageLiveMeasures ==", phone.Send("tap Ok"));
                // The Casa line is replaced in place and the file order is kept.
                Assert.Equal("Casa;§;casa1234\nMITEMEX_01;§;segreta\n", File.ReadAllText(phone.File("Hotspot.txt")));
            }
        }

        [Fact]
        public void LiveMeasures_FollowsTheWifiAndExitsToTheSettings()
        {
            using (Phone phone = LiveMeasures())
            {
                // Before joining, Connect is enabled and Start is disabled; after joining
                // MITEMEX_01 the two swap, and "wait 10" lets the page refresh.
                string live = phone.Send("wait 10");
                Assert.Contains("Button ConnectButton [Connect]\nButton StartButton [Start] (disabled)", live);
                phone.Send("tap ConnectButton", "tap Get wireless networks", "row 1", "tap Connect", "type PasswordText segreta", "tap Ok");
                Assert.Contains("Button ConnectButton [Connect] (disabled)\nButton StartButton [Start]\n", phone.Send("wait 10"));
                phone.Send("tap Start");
                // Starting shows the connected network name in quotes.
                Assert.Contains("\"MITEMEX_01\"", phone.Send("wait 10"));
                Assert.StartsWith("== PageLiveMeasures ==", phone.Send("back"));
                // Exit warns about the disconnection, and Yes opens the system Wi-Fi settings over
                // the network list until "back" closes them.
                Assert.Contains("Alert: Disconnect | You have been disconnected", phone.Send("tap Exit"));
                string settings = phone.Send("answer Yes");
                Assert.StartsWith("== PageNetworkList ==", settings);
                Assert.Contains("System screen: android.settings.WIFI_SETTINGS", settings);
                Assert.DoesNotContain("System screen", phone.Send("back"));
                phone.Send("back");
                // Back on live measures after the disconnection, the buttons return to their
                // not-connected state.
                Assert.Contains("Button ConnectButton [Connect]\nButton StartButton [Start] (disabled)", phone.Send("wait 10"));
            }
        }
    }
}
