/*
 * Exercises the station list through a Phone driven by text commands, checking the screen text
 * each Send returns and the Data.txt file in the phone's folder. The delete test opens a second
 * Phone on the same folder to show the removal persists. The other test walks from the list into
 * the login page and back out.
 */
using System.IO;
using Xunit;

namespace Mitemex.Tests
{
    public class StationListTests
    {
        [Fact]
        public void Delete_AsksThenRemovesTheStationForGood()
        {
            string folder = StartTests.WithStations();
            using (var phone = new Phone(folder))
            {
                // Answering No must leave row 1 unchanged, which shows the confirmation alert
                // comes before any removal.
                Assert.Contains("Alert: Rimuovi centrale | Vuoi veramente rimuovere la centrale ABCD1234? | Si | No", phone.Send("row 1 Delete"));
                Assert.Contains("row 1: Stazione Uno", phone.Send("answer No"));
                phone.Send("row 1 Delete");
                string screen = phone.Send("answer Si");
                // Once confirmed, the second station moves up to row 1 and the code also
                // disappears from Data.txt.
                Assert.Contains("row 1: Stazione Due", screen);
                Assert.DoesNotContain("Stazione Uno", screen);
                Assert.DoesNotContain("ABCD1234", File.ReadAllText(phone.File("Data.txt")));
            }
            // A fresh Phone on the same folder reloads the saved list, so the deletion must have
            // reached disk and not only the screen.
            using (var phone = new Phone(folder))
                Assert.DoesNotContain("Stazione Uno", phone.Screen);
        }

        [Fact]
        public void AddStationAndSettings_OpenLoginAndLiveMeasures()
        {
            using (var phone = new Phone(StartTests.WithStations()))
            {
                string login = phone.Send("tap Add Station");
                Assert.StartsWith("== PageLogin ==", login);
                Assert.Contains("Button ConnectButton [Connect] (disabled)", login);
                // A seven-character code keeps Connect disabled, and the eight-character code on
                // the next line enables it.
                Assert.Contains("Button ConnectButton [Connect] (disabled)", phone.Send("type StationCodeText ABCD123"));
                // Carriage returns are stripped and a newline is appended, so the match needs
                // "[Connect]" to end its line with no "(disabled)" suffix.
                Assert.Contains("Button ConnectButton [Connect]\n", phone.Send("type StationCodeText ABCD1234").Replace("\r", "") + "\n");
                Assert.Contains("Alert: Info | Codice centrale : eccc Password : eccc | OK", phone.Send("tap Help"));
                phone.Send("answer OK");
                // Both "back" and BackButton return to the list, and SettingButton on the list
                // opens live measures.
                Assert.StartsWith("== PageStationsList ==", phone.Send("back"));
                phone.Send("tap Add Station");
                Assert.StartsWith("== PageStationsList ==", phone.Send("tap BackButton"));
                Assert.StartsWith("== PageLiveMeasures ==", phone.Send("tap SettingButton"));
            }
        }
    }
}
