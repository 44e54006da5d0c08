/*
 * Checks that Update refreshes each station's description from its device table. A station whose
 * data table is missing is reported and removed from both the list and Data.txt. When the database
 * lacks the station's tables altogether, an error is shown and the station is kept. Seed rows use
 * the ";§;"-separated layout that is asserted on later.
 */
using System.IO;
using Xunit;

namespace Mitemex.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void Update_RefreshesDescriptionsRemovesMissingStationsAndKeepsOnError()
        {
            string db = Database.File(Database.Sample);
            string folder = StartTests.WithStations(
                "ABCD1234;§;pass1234;§;Vecchio nome;§;12/01/2026 10:00:00;§;True;§;\n" +
                "EFGH5678;§;roma5678;§;Magazzino Roma;§;12/02/2026 10:00:00;§;True;§;\n");
            using (var phone = new Phone(folder, db))
            {
                // The database is changed after the phone has started, so the new name can only
                // come from Update reading it.
                Database.Execute(db, "UPDATE [TBL_ABCD1234_DEVICE] SET Description = 'Nuovo nome'");
                Database.Execute(db, "DROP TABLE [TBL_EFGH5678_DATA]");
                string screen = phone.Send("tap Update");
                Assert.Contains("row 1: Nuovo nome", screen);
                Assert.Contains("Alert: Errore | La tabella relativa alla centrale : EFGH5678", screen);
                // After the error is dismissed only one row remains, confirming EFGH5678 was
                // dropped.
                Assert.DoesNotContain("row 2", phone.Send("answer OK"));
                string data = File.ReadAllText(phone.File("Data.txt"));
                Assert.Contains("Nuovo nome", data);
                Assert.DoesNotContain("EFGH5678", data);
            }
            // The same folder is reopened with a database holding only an unrelated table, so
            // updating ABCD1234 fails.
            using (var phone = new Phone(folder, Database.Script("CREATE TABLE Other (Id INT);")))
            {
                Assert.Contains("Alert: Errore | Aggiornamento della centrale ABCD1234non riuscito | OK", phone.Send("tap Update"));
                Assert.Contains("row 1: Nuovo nome", phone.Send("answer OK"));
                // The failing station stays both on screen and in Data.txt.
                Assert.Contains("ABCD1234", File.ReadAllText(phone.File("Data.txt")));
            }
        }
    }
}
