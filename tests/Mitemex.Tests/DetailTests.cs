/*
 * Fills the station table with one reading a day for the last 13 days, with temperature 10 plus
 * the number of days ago. Through the phone driver, it checks Avg/Max/Min on the temperature
 * detail page for the day, the last 7 days, the last 31 days and a picked date. It also checks
 * that the chart draws pixels, that a reconnect picks up a new reading, and that the detail
 * follows the sensor whose value is shown.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Mitemex.Tests
{
    public class DetailTests
    {
        [Fact]
        public void Detail_ShowsMaxMinAvgForDayWeekMonthAndPickedDate()
        {
            string db = Database.File(Database.Script(Database.DataTable));
            // Today reads 10 and 12 days ago reads 22. The default day view therefore shows
            // 10/10/10.
            for (int days = 12; days >= 0; days--)
                Database.AddReading(db, "ABCD1234", TimeSpan.FromDays(days), 3, Database.Readings(10 + days, 40));
            using (var phone = new Phone(StartTests.WithStations(StartTests.Milano), db))
            {
                phone.Send("row 1 Connect");
                string detail = phone.Send("tap TemperatureUI");
                Assert.StartsWith("== PageMeasureDetail ==", detail);
                Assert.Contains("Avg\nMax\nMin\n10'C\n10'C\n10'C", detail);
                Assert.Matches(@"Canvas CanvasDetails: [1-9]\d* px drawn", detail);
                // The last 7 days cover days 0 to 6, readings 10 to 16, giving an average of 13, a
                // max of 16 and a min of 10. The 31-day view takes all 13 readings (10 to 22),
                // giving an average of 16.
                Assert.Contains("Avg\nMax\nMin\n13'C\n16'C\n10'C", phone.Send("tap Last 7 days"));
                Assert.Contains("Avg\nMax\nMin\n16'C\n22'C\n10'C", phone.Send("tap Last 31 days"));
                phone.Send("tap Day");
                Assert.Contains("Avg\nMax\nMin\n13'C\n13'C\n13'C", phone.Send("date " + DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd")));
                // With the date set to 3 days ago, the week runs back from that day over days 3 to
                // 9, readings 13 to 19, giving an average of 16.
                Assert.Contains("Avg\nMax\nMin\n16'C\n19'C\n13'C", phone.Send("tap Last 7 days"));

                // the week of a Sunday gets its day names, and a double tap its grid
                phone.Send("date " + DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek).ToString("yyyy-MM-dd"));
                int week = Drawn(phone.Send("tap Last 7 days"));
                // A double tap on the canvas adds the grid, so more pixels are drawn than for the
                // plain week.
                Assert.True(Drawn(phone.Send("tap CanvasDetails")) > week);
                Assert.StartsWith("== PageMeasures ==", phone.Send("back"));

                // a new connect shows the station's readings of now
                phone.Send("back");
                // Today now has two readings, 10 and 30, so the day view becomes Avg 20, Max 30,
                // Min 10.
                Database.AddReading(db, "ABCD1234", TimeSpan.Zero, 3, Database.Readings(30, 40));
                phone.Send("row 1 Connect");
                Assert.Contains("Avg\nMax\nMin\n20'C\n30'C\n10'C", phone.Send("tap TemperatureUI"));
            }

            // the detail is of the sensor whose reading is shown, of two at other addresses
            using (var phone = new Phone(StartTests.WithStations("EFGH5678;§;roma5678;§;Magazzino Roma;§;12/01/2026 10:00:00;§;True;§;\n")))
            {
                Assert.Contains("\n19.5 'C", phone.Send("row 1 Connect"));
                Assert.Contains("Min\n20'C\n19.5'C\n19.5'C", phone.Send("tap TemperatureUI"));
                phone.Send("back");
                Assert.Contains("Min\n60%\n60%\n60%", phone.Send("tap HumidityUI"));
            }
        }

        /// <summary>
        /// Reads the pixel count from the canvas line. If the line is absent, int.Parse gets an
        /// empty group and throws.
        /// </summary>
        static int Drawn(string screen) => int.Parse(Regex.Match(screen, @"Canvas CanvasDetails: (\d+) px drawn").Groups[1].Value);
    }
}
