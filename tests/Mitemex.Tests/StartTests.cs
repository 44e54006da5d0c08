/*
 * Checks the first page the app opens. Login appears when there are no saved stations or Data.txt
 * holds a malformed line, the station list when the file parses, and the internet warning when
 * offline. It also checks that a last-connection date written under Italian culture is still read
 * under en-US. The second test covers Retry, which checks connectivity again, and Local mode,
 * which opens live measures without internet.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Mitemex.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Each station is one line with its fields ended by ;§;. The fields are code, password,
        /// name, last connection, and a flag.
        /// </summary>
        internal const string TwoStations =
            "ABCD1234;§;pw;§;Stazione Uno;§;12/01/2026 10:00:00;§;True;§;\n" +
            "EFGH5678;§;pw2;§;Stazione Due;§;12/02/2026 10:00:00;§;True;§;\n";

        /// <summary>The sample's station ABCD1234, saved.</summary>
        internal const string Milano = "ABCD1234;§;pass1234;§;Ufficio Milano;§;12/01/2026 10:00:00;§;True;§;\n";

        internal static string WithStations(string data = TwoStations)
        {
            string folder = Phone.NewFolder();
            File.WriteAllText(Path.Combine(folder, "Data.txt"), data);
            return folder;
        }

        [Fact]
        public void Start_OpensLoginStationListOrInternetWarning()
        {
            using (var phone = new Phone())
            {
                Assert.StartsWith("== PageLogin ==", phone.Screen);
                // As the first page, login offers no back button.
                Assert.DoesNotContain("Tap BackButton", phone.Screen);
            }
            using (var phone = new Phone(WithStations()))
            {
                Assert.StartsWith("== PageStationsList ==", phone.Screen);
                Assert.Contains("row 1: Stazione Uno | Ultima connessione : | 12/01/2026 10:00:00 | Codice centrale : | ABCD1234", phone.Screen);
                Assert.Contains("row 2: Stazione Due", phone.Screen);
            }
            using (var phone = new Phone(WithStations(), offline: true))
                Assert.StartsWith("== PageInternetWarning ==", phone.Screen);
            // An extra line with only two fields makes the app open login instead of the list.
            using (var phone = new Phone(WithStations(TwoStations + "EFGH5678;§;rotta\n")))
                Assert.StartsWith("== PageLogin ==", phone.Screen);

            // the stations saved in one language are still there in another
            string folder = WithStations(Milano);
            // The default culture is process-wide and reaches the phone's threads, so finally
            // resets it for later tests.
            try
            {
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("it-IT");
                // The saved time has whole seconds only, so one second of slack keeps the connect
                // time within the range.
                DateTime before = DateTime.Now.AddSeconds(-1);
                using (var phone = new Phone(folder))
                    phone.Send("row 1 Connect");
                DateTime after = DateTime.Now;
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
                using (var phone = new Phone(folder))
                {
                    Match row = Regex.Match(phone.Screen, @"row 1: Ufficio Milano \| Ultima connessione : \| (.+?) \|");
                    Assert.True(row.Success, phone.Screen);
                    Assert.InRange(DateTime.Parse(row.Groups[1].Value, new CultureInfo("en-US")), before, after);
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void InternetWarning_RetryChecksAgainAndLocalModeOpensLiveMeasures()
        {
            using (var phone = new Phone(WithStations(), offline: true))
            {
                // Still offline, Retry raises an alert; "internet on" then restores connectivity
                // for the next Retry.
                Assert.Contains("Alert: Error | Internet unavailable | OK", phone.Send("tap Retry"));
                phone.Send("answer OK", "internet on");
                Assert.StartsWith("== PageStationsList ==", phone.Send("tap Retry"));
            }
            using (var phone = new Phone(offline: true))
            {
                phone.Send("internet on");
                // With no saved stations, a successful Retry leads to login instead of the list.
                Assert.StartsWith("== PageLogin ==", phone.Send("tap Retry"));
            }
            using (var phone = new Phone(offline: true))
                Assert.StartsWith("== PageLiveMeasures ==", phone.Send("tap Local mode"));
        }
    }
}
