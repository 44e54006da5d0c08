/*
 * Builds a SQLite database holding three readings of station ABCD1234, one per blob version, and
 * serves it through a local TdsServer. It then checks that Azure decodes each version's sensors
 * into types, addresses and values, and that ReadLastData picks the newest reading. An unknown
 * station code, which has no table, gives null from ReadLastData and an empty Measures list from
 * DetailedData.
 */
using System;
using System.Collections.Generic;
using Mitemex.Droid;
using SqlServer;
using Xunit;

namespace Mitemex.Tests
{
    public class AzureTests
    {
        [Fact]
        public void Azure_ReadsTheMeasuresOfEachVersion()
        {
            string db = Database.File(Database.Script(Database.DataTable));
            // Version 1 stores values as doubles and the other versions as floats (see
            // Database.Blob). Taken two hours ago, this is the oldest reading, and the asserts
            // expect it at index 0.
            Database.AddReading(db, "ABCD1234", TimeSpan.FromHours(2), 1, Database.Blob(1, (7, new[] { 21.25, 1013 })));
            Database.AddReading(db, "ABCD1234", TimeSpan.FromHours(1), 2, Database.Blob(2, (2, new[] { 320.0 }), (1, new[] { 45.0 })));
            // Hand-built version 3 blob with one sensor: count 1, then address 9, type 5, two zero
            // bytes and value count 1, followed by a float. The asserts read these back as type 5
            // and address 9.
            var v3 = new List<byte> { 1, 9, 5, 0, 0, 1 };
            v3.AddRange(BitConverter.GetBytes(650f));
            Database.AddReading(db, "ABCD1234", TimeSpan.Zero, 3, v3.ToArray());
            var server = new TdsServer(db);
            string name = "tcp:127.0.0.1," + server.Port;
            var azure = new Azure();

            clsDetailedMeasures detailed = azure.DetailedData("ABCD1234", DateTime.Now, name, "db", "user", "password");
            Assert.Equal(3, detailed.MeasuresTimestamp.Count);
            Assert.Equal(new[] { 21.25, 1013 }, detailed.Measures[0][0].m_Values);
            Assert.Equal(7, detailed.Measures[0][0].m_Type);
            Assert.Equal(new[] { 320.0 }, detailed.Measures[1][0].m_Values);
            Assert.Equal(new[] { 45.0 }, detailed.Measures[1][1].m_Values);
            Assert.Equal((5, 9, 650.0), (detailed.Measures[2][0].m_Type, detailed.Measures[2][0].m_Address, detailed.Measures[2][0].m_Values[0]));

            // The newest reading (TimeSpan.Zero) is the version 3 one, so its type 5, address 9
            // sensor comes first.
            List<cls_Sensor> last = azure.ReadLastData("ABCD1234", name, "db", "user", "password");
            Assert.Equal((5, 9), (last[0].m_Type, last[0].m_Address));
            Assert.Null(azure.ReadLastData("ZZZZ9999", name, "db", "user", "password"));
            Assert.Empty(azure.DetailedData("ZZZZ9999", DateTime.Now, name, "db", "user", "password").Measures);
            server.Stop();
        }
    }
}
