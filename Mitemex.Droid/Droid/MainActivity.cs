/*
 * Hosts the shared Xamarin.Forms App inside an AppCompat activity. It is not the launcher, because
 * SplashActivity starts it. The tab and toolbar layouts are assigned before base.OnCreate so the
 * Forms activity picks them up. Because screen size and orientation changes are declared, rotating
 * the device does not recreate the activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Mitemex.Droid
{
    [Activity(Label = "Mitemex", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}
