using System.Collections.Generic;
using Android.App;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(Mitemex.Droid.Settings))]

namespace Mitemex.Droid
{
    public class Settings : iSettings
    {
        //Apre le impostazioni wifi del telefono
        public void OpenSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionWifiSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        //Registra i DeviceId delle centrali come tag delle notifiche
        public void UpdateNotifications(List<string> DeviceIds)
        {
            new MyFirebaseIIDService().SendRegistrationToServer(DeviceIds);
        }
    }
}
