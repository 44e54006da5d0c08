/*
 * Defines two Firebase-driven Android services. The first reacts to a token refresh by
 * re-registering the device with an Azure Notification Hub, tagged with the device id of each
 * station in Support.m_ListStations. The second turns each incoming data message into a system
 * notification that opens MainActivity, and appends a record of it to Notifications.txt through
 * FileMethods. Registration always unregisters everything for the current token before registering
 * again, so the hub ends up holding only the latest tag set. Exceptions in registration are
 * swallowed.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Mitemex.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;

            // Registration reads the current token itself rather than receiving refreshedToken.
            SendRegistrationToServer();
        }
        public void SendRegistrationToServer()
        {
            List<string> tags = new List<string>();
            try
            {
                var hub = new WindowsAzure.Messaging.NotificationHub("<notification-hub-name>", "Endpoint=sb://<hub-namespace>.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>", this); //New hub every token refresh there is to get the new id token.
                string refreshedToken;

                if (Support.m_ListStations.Count > 0)
                {
                    if (Support.m_ListStations != null)
                    {
                        foreach (clsStation Station in Support.m_ListStations)
                        {
                            // Each station's device id becomes one tag. An empty station list
                            // registers the token with no tags.
                            tags.Add(Station.m_DeviceId);
                        }
                    }
                }

                // Removing the old registrations first makes the new Register call replace the tag
                // list rather than add to it.
                hub.UnregisterAll(FirebaseInstanceId.Instance.Token); //To refresh with new TagList every time
                refreshedToken = hub.Register(FirebaseInstanceId.Instance.Token, tags.ToArray()).RegistrationId;
            }
            catch (Exception) { }
        }

        // Performs the same unregister-then-register sequence with tags supplied by the caller, on
        // a thread-pool thread. Because it is async void, the caller cannot await it or observe
        // failures, which are swallowed.
        public async void SendRegistrationToServer(List<string> tags)
        {
            await Task.Run(() =>
            {
                try
                {
                    var hub = new WindowsAzure.Messaging.NotificationHub("<notification-hub-name>", "Endpoint=sb://<hub-namespace>.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>", this);
                    hub.UnregisterAll(FirebaseInstanceId.Instance.Token);
                    hub.Register(FirebaseInstanceId.Instance.Token, tags.ToArray());
                }
                catch (Exception) { }
            });

        }
    }

    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        public override void OnMessageReceived(RemoteMessage message)
        {
            var data = message.Data;
            // Expects the data payload to carry "message" and "title" keys.
            var body = data["message"];
            string title = data["title"];

            SendNotification(body, title, message.Data);

            FileMethods fm = new FileMethods();
            // Appends one line per message, with the local time, title and body separated by
            // "°°°".
            fm.AppendFile(DateTime.Now.ToString() + "°°°" + title + "°°°" + body + Environment.NewLine, "Notifications.txt");
        }

        void SendNotification(string messageBody, string title, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings an existing MainActivity forward instead of stacking a new one.
            // Every payload entry is copied as an extra so the activity can read it.
            intent.AddFlags(ActivityFlags.ClearTop);

            foreach (var key in data.Keys) //Package data to transfer
            {
                intent.PutExtra(key, data[key]);
            }

            // Request code 0 and OneShot mean the intent can fire once, and a later notification's
            // intent replaces this one.
            var pendingIntent = PendingIntent.GetActivity(this, 0 /*Request code*/, intent, PendingIntentFlags.OneShot);

            var notificationBuilder = new NotificationCompat.Builder(this)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(title)
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetPriority(0)
                .SetVibrate(new long[] { 200, 200, 200, 200 })
                .SetOngoing(true)
                .SetContentIntent(pendingIntent)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));

            notificationBuilder.SetCategory("CATEGORY_SYSTEM");
            notificationBuilder.SetVisibility(1);
            // This call overrides the SetPriority(0) made earlier in the builder chain.
            notificationBuilder.SetPriority(1);
            var notificationManager = NotificationManager.FromContext(this);

            // The fixed id 0 makes each new notification replace the previous one. SetOngoing
            // keeps it from being swiped away, while SetAutoCancel clears it when tapped.
            notificationManager.Notify(0 /*Id of notification*/, notificationBuilder.Build());
        }
    }
}
