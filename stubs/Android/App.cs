// Stand-in for Android.App and Android.Content as the head uses them: activities started through intents on the
// main looper (the system keeps their stack, and a screen for intents that name an action), services, pending
// intents and the notification manager, which keeps what it posts for the phone to show.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000
    }

    public abstract class Context
    {
        public const string WifiService = "wifi";

        /// <summary>
        /// The intent's flags are not looked at here; Android requires NewTask when an activity is
        /// started from a context that is not an activity.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Looper.MainLooper.Post(() => Android.App.ActivityManager.Start(intent));
        }

        public virtual object GetSystemService(string name)
        {
            // Any other name gives null in this stub, where Android returns the matching system
            // service.
            return name == WifiService ? WifiManager.Instance : null;
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Type ComponentType { get; }

        public string Action { get; }

        public ActivityFlags Flags { get; private set; }

        public IDictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : ContextWrapper
    {
    }

    public class Activity : ContextWrapper
    {
        internal void PerformCreate()
        {
            OnCreate(null);
            OnResume();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
        }

        protected virtual void OnResume()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
            ActivityManager.Activities.Remove(this);
        }
    }

    /// <summary>The system side: the stack of activities and the system screen shown over them.</summary>
    public static class ActivityManager
    {
        public static List<Activity> Activities { get; } = new List<Activity>();

        /// <summary>The action of the system screen on top (the Wi-Fi settings), or null.</summary>
        public static string SystemScreen { get; set; }

        public static Activity Top => Activities.Count > 0 ? Activities[Activities.Count - 1] : null;

        internal static void Start(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                SystemScreen = intent.Action;
                return;
            }
            Activity below = Top;
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            Activities.Add(activity);
            if (below != null && below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                below.Finish();
            activity.PerformCreate();
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public class PendingIntent
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The request code and flags are ignored in this stub; Android uses them to match and
            // reuse an existing pending intent, and OneShot makes it usable once.
            return new PendingIntent(intent);
        }
    }

    public class Notification
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
    }

    public class NotificationManager
    {
        static readonly NotificationManager s_manager = new NotificationManager();

        /// <summary>Every notification posted, in order, for the phone to show.</summary>
        public static List<Notification> Posted { get; } = new List<Notification>();

        public static NotificationManager FromContext(Context context) => s_manager;

        public void Notify(int id, Notification notification)
        {
            // The id is ignored here, so each call adds another entry; Android replaces a shown
            // notification that has the same id.
            lock (Posted)
                Posted.Add(notification);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Android.App.Notification _notification = new Android.App.Notification();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// This setter and the others below, except the title and text ones, drop their
            /// argument in this stub; the support library's builder stores each on the
            /// notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder SetContentIntent(Android.App.PendingIntent intent) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetCategory(string category) => this;
            public Builder SetVisibility(int visibility) => this;
            public Android.App.Notification Build() => _notification;
        }
    }
}
