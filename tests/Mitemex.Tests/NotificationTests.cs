/*
 * Checks that a push, written as code|title|text, is shown and appended to Notifications.txt only
 * for stations saved on the phone. A push keeps arriving after a token refresh and stops once the
 * station is deleted. It returns after a restart with the station written back to Data.txt. The
 * second test checks that the notifications page lists each saved line, and lists none when no
 * file exists.
 */
using System.IO;
using Xunit;

namespace Mitemex.Tests
{
    public class NotificationTests
    {
        [Fact]
        public void Push_ReachesTheDeviceOnlyForItsSavedStations()
        {
            string folder = Phone.NewFolder();
            using (var phone = new Phone(folder))
            {
                phone.Send("type StationCodeText ABCD1234", "type PasswordText pass1234", "tap Connect", "answer OK");
                Assert.Contains("Notification: Allarme | Temperatura alta", phone.Send("push ABCD1234|Allarme|Temperatura alta"));
                // Saved entries join their fields with °°°.
                Assert.Contains("°°°Allarme°°°Temperatura alta", File.ReadAllText(phone.File("Notifications.txt")));
                // EFGH5678 was never saved on this phone, so its push shows nothing.
                Assert.DoesNotContain("Notification:", phone.Send("push EFGH5678|Altro|Mai salvata"));
                phone.Send("token");
                Assert.Contains("Notification: Allarme | Ancora", phone.Send("push ABCD1234|Allarme|Ancora"));
                // Deleting needs the confirmation answer "Si" before the push stops reaching the
                // device.
                phone.Send("row 1 Delete", "answer Si");
                Assert.DoesNotContain("Notification:", phone.Send("push ABCD1234|Allarme|Cancellata"));
            }
            File.WriteAllText(Path.Combine(folder, "Data.txt"), StartTests.Milano);
            using (var phone = new Phone(folder))
                Assert.Contains("Notification: Allarme | Dopo il riavvio", phone.Send("push ABCD1234|Allarme|Dopo il riavvio"));
        }

        [Fact]
        public void NotificationsPage_ListsTheSavedNotifications()
        {
            string folder = StartTests.WithStations(StartTests.Milano);
            using (var phone = new Phone(folder))
            {
                phone.Send("row 1 Connect");
                Assert.DoesNotContain("row ", phone.Send("tap Notifications"));
                phone.Send("tap BackButton");
            }
            // Each line is date°°°title°°°text. The page lists them in file order as title | date
            // | text.
            File.WriteAllText(Path.Combine(folder, "Notifications.txt"), "12/13/2026 08:00:00°°°Allarme°°°Temperatura alta\n12/13/2026 09:00:00°°°Info°°°Tutto ok\n");
            using (var phone = new Phone(folder))
            {
                phone.Send("row 1 Connect");
                string page = phone.Send("tap Notifications");
                Assert.Contains("row 1: Allarme | 12/13/2026 08:00:00 | Temperatura alta\nrow 2: Info | 12/13/2026 09:00:00 | Tutto ok", page);
                Assert.StartsWith("== PageMeasures ==", phone.Send("tap BackButton"));
            }
        }
    }
}
