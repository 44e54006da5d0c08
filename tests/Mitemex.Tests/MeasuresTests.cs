/*
 * Runs the measures page against a fresh file built from the sample script, so the tests can add
 * readings while the app runs. The first test covers the first connect, the Update button and the
 * 60-second timer reload. It also checks that the favorite row moves to the large display, that a
 * smaller reading shrinks the list, and that the favorite persists in a new phone. The second test
 * steps the IAQ value across every band boundary.
 */
using System;
using System.IO;
using Xunit;

namespace Mitemex.Tests
{
    public class MeasuresTests
    {
        [Fact]
        public void Connect_ShowsTheLastReadingRefreshesAndKeepsTheFavorite()
        {
            string db = Database.File(Database.Sample);
            string folder = StartTests.WithStations(StartTests.Milano);
            using (var phone = new Phone(folder, db))
            {
                string measures = phone.Send("row 1 Connect");
                Assert.StartsWith("== PageMeasures ==", measures);
                Assert.Contains("Ufficio Milano\nCode : ABCD1234\nLast update : ", measures);
                Assert.Contains("Interior Air Quality\n42\nGood", measures);
                Assert.Contains("48 %", measures);
                Assert.Contains("21.5 'C", measures);
                Assert.Contains("row 1: 40 dB | Noise | Location\nrow 2: 320 lx | Lux | Location", measures);
                // Connecting replaces the saved last-connection date in Data.txt.
                Assert.DoesNotContain("12/01/2026 10:00:00", File.ReadAllText(phone.File("Data.txt")));

                Database.AddReading(db, "ABCD1234", TimeSpan.Zero, 3, Database.Readings(25.5, 75, noise: 41));
                measures = phone.Send("tap Update");
                Assert.Contains("Interior Air Quality\n75\nAverage", measures);
                Assert.Contains("25.5 'C", measures);
                Assert.Contains("row 1: 41 dB | Noise", measures);

                // A version 1 blob (doubles) is decoded the same way as version 3.
                Database.AddReading(db, "ABCD1234", TimeSpan.Zero, 1, Database.Readings(26.5, 120, version: 1, noise: 42));
                // Fifty-nine seconds in, the page still shows the earlier reading; one more second
                // triggers the reload.
                Assert.DoesNotContain("26.5 'C", phone.Send("wait 59"));
                Assert.Contains("26.5 'C", phone.Send("wait 1"));

                // Marking the noise row as favorite moves its value into the large display and
                // shifts pressure and air quality up to rows 3 and 4.
                measures = phone.Send("menu 1 Favorite");
                Assert.Contains("\n42\ndB\n", measures);
                Assert.Contains("row 3: 1013 mb | Pressure | Location\nrow 4: 120 IAQ | Air quality | Location", measures);
                Assert.Contains("Ufficio Milano\nNoise\n", phone.Send("tap AirQualityText"));
                phone.Send("back");

                // This reading has only the temperature group and noise. Only pressure and IAQ are
                // left as rows, and there is no row 3.
                Database.AddReading(db, "ABCD1234", TimeSpan.Zero, 3, Database.Blob(3, (7, new[] { 22.5, 1013, 48, 60 }), (1, new[] { 43.0 })));
                measures = phone.Send("tap Update");
                Assert.Contains("\n43\ndB\n", measures);
                Assert.Contains("row 1: 1013 mb | Pressure | Location\nrow 2: 60 IAQ | Air quality | Location", measures);
                Assert.DoesNotContain("row 3", measures);
            }
            // A new phone on the same folder still shows noise in the large display, so the
            // favorite was saved.
            using (var phone = new Phone(folder, db))
                Assert.Contains("\n43\ndB\n", phone.Send("row 1 Connect"));

            // a long name is shortened in the header only
            using (var phone = new Phone(StartTests.WithStations("ABCD1234;§;pass1234;§;Ufficio Milano, sede di via Roma;§;12/01/2026 10:00:00;§;True;§;\n"), db))
            {
                // The header cuts the long name after "sede" and appends ..; the station list and
                // Data.txt keep the full name.
                Assert.Contains("\nUfficio Milano, sede ..\nCode : ABCD1234", phone.Send("row 1 Connect"));
                Assert.Contains("row 1: Ufficio Milano, sede di via Roma |", phone.Send("back"));
                Assert.Contains("Ufficio Milano, sede di via Roma", File.ReadAllText(phone.File("Data.txt")));
            }
        }

        [Fact]
        public void IaqIndicator_ShowsTheBandOfTheReading()
        {
            string db = Database.File(Database.Sample);
            using (var phone = new Phone(StartTests.WithStations(StartTests.Milano), db))
            {
                phone.Send("row 1 Connect");
                // Boundaries: up to 50 is Good, 51–100 Average, 101–150 Little bad, 151–200 Bad,
                // 201–300 Worse, and above 300 Very bad.
                foreach (var (iaq, band) in new[] { (50, "Good"), (51, "Average"), (100, "Average"), (101, "Little bad"), (150, "Little bad"),
                    (151, "Bad"), (200, "Bad"), (201, "Worse"), (300, "Worse"), (301, "Very bad") })
                {
                    Database.AddReading(db, "ABCD1234", TimeSpan.Zero, 3, Database.Readings(21.5, iaq));
                    Assert.Contains("\n" + iaq + "\n" + band + "\n", phone.Send("tap Update"));
                }
                Database.AddReading(db, "ABCD1234", TimeSpan.Zero, 3, Database.Readings(21.5, 42.5));
                // A fractional IAQ keeps its decimal in the display and still falls in the Good
                // band.
                Assert.Contains("\n42.5\nGood\n", phone.Send("tap Update"));
            }
        }
    }
}
