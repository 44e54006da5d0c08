using Android.OS;

namespace Mitemex.Tests
{
    /// <summary>Forms started on the Android stand-in, for tests of the app's rules without a phone.</summary>
    static class FormsPlatform
    {
        static FormsPlatform()
        {
            Looper.PrepareMainLooper();
            Xamarin.Forms.Forms.Init(Android.App.Application.Context, null);
        }

        public static void Init()
        {
        }
    }
}
