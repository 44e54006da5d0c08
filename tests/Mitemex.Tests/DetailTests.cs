using System;
using Xunit;

namespace Mitemex.Tests
{
    public class DetailTests
    {
        [Fact]
        public void Detail_ShowsMaxMinAvgForDayWeekMonthAndPickedDate()
        {
            string db = Database.File(Database.Script(Database.DataTable));
            for (int days = 12; days >= 0; days--)
                Database.AddReading(db, "ABCD1234", TimeSpan.FromDays(days), 3, Database.Readings(10 + days, 40));
            using (var phone = new Phone(StartTests.WithStations(StartTests.Milano), db))
            {
                phone.Send("row 1 Connect");
                string detail = phone.Send("tap TemperatureUI");
                Assert.StartsWith("== PageMeasureDetail ==", detail);
                Assert.Contains("Avg\nMax\nMin\n10'C\n10'C\n10'C", detail);
                Assert.Matches(@"Canvas CanvasDetails: [1-9]\d* px drawn", detail);
                Assert.Contains("Avg\nMax\nMin\n13'C\n16'C\n10'C", phone.Send("tap Last 7 days"));
                Assert.Contains("Avg\nMax\nMin\n16'C\n22'C\n10'C", phone.Send("tap Last 31 days"));
                phone.Send("tap Day");
                Assert.Contains("Avg\nMax\nMin\n13'C\n13'C\n13'C", phone.Send("date " + DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd")));
                Assert.StartsWith("== PageMeasures ==", phone.Send("back"));
            }
        }
    }
}
