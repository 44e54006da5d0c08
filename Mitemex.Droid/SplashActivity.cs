/*
 * Acts as the launcher activity, showing the splash theme, then starts MainActivity after a 500 ms
 * delay. NoHistory keeps it out of the back stack, so returning from MainActivity does not show it
 * again. The back button is ignored during the wait.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;

namespace Mitemex
{
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        static readonly string TAG = "X:" + typeof(SplashActivity).Name;

        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
            Log.Debug(TAG, "SplashActivity.OnCreate");
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Start queues the lambda on the thread pool. SimulateStartup is async void, so this
            // task completes at its first await while the rest of the work continues separately.
            Task startupWork = new Task(() => { SimulateStartup(); });
            startupWork.Start();
        }

        public override void OnBackPressed() { }

        async void SimulateStartup()
        {
            Log.Debug(TAG, "Performing some startup work that takes a bit of time.");
            await Task.Delay(500);
            Log.Debug(TAG, "Startup work is finished - starting MainActivity.");
            // The application context is used because this line runs after the delay, away from
            // the activity's lifecycle callbacks.
            StartActivity(new Intent(Application.Context, typeof(Mitemex.Droid.MainActivity)));
        }
    }
}
