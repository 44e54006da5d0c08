/*
 * Drives the login page through its four results: wrong password, unknown station code, success,
 * and a database without the station's table. Each result is checked by its alert text. A success
 * also saves the station to Data.txt and opens the station list. A second phone on the same folder
 * starts from that list and adds another station as row 2.
 */
using System.IO;
using Xunit;

namespace Mitemex.Tests
{
    public class LoginTests
    {
        [Fact]
        public void Login_AnswersItsFourResultsAndAddsTheStation()
        {
            string folder = Phone.NewFolder();
            using (var phone = new Phone(folder))
            {
                phone.Send("type StationCodeText ABCD1234", "type PasswordText wrong");
                Assert.Contains("Alert: Errore | Password | OK", phone.Send("tap Connect"));
                // Each alert has to be answered before the next input reaches the page.
                phone.Send("answer OK", "type StationCodeText ZZZZ9999");
                Assert.Contains("Alert: Errore | Codice centrale non disponibile | OK", phone.Send("tap Connect"));
                phone.Send("answer OK", "type StationCodeText ABCD1234", "type PasswordText pass1234");
                Assert.Contains("Alert: Connessione ok", phone.Send("tap Connect"));
                string list = phone.Send("answer OK");
                Assert.StartsWith("== PageStationsList ==", list);
                Assert.Contains("row 1: Ufficio Milano", list);
                // Saved fields are joined by ;§;, starting with code, password and name.
                Assert.StartsWith("ABCD1234;§;pass1234;§;Ufficio Milano;§;", File.ReadAllText(phone.File("Data.txt")));
            }
            // The same folder keeps Data.txt, so this phone opens on the station list and must go
            // through Add Station.
            using (var phone = new Phone(folder))
            {
                phone.Send("tap Add Station", "type StationCodeText EFGH5678", "type PasswordText roma5678", "tap Connect");
                string list = phone.Send("answer OK");
                Assert.StartsWith("== PageStationsList ==", list);
                Assert.Contains("row 2: Magazzino Roma", list);
            }
            // The script creates only an unrelated table, so the station lookup fails and the
            // generic error is shown.
            using (var phone = new Phone(db: Database.Script("CREATE TABLE Other (Id INT);")))
            {
                phone.Send("type StationCodeText ABCD1234", "type PasswordText pass1234");
                Assert.Contains("Alert: Errore | Errore generico | OK", phone.Send("tap Connect"));
            }
        }
    }
}
