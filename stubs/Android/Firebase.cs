// Stand-in for Firebase (the device token, the two services' bases, RemoteMessage) and for the notification
// hub client, whose hub keeps each device's tags so that a push reaches only the devices registered with its tag.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The device token; the phone makes it.</summary>
        public string Token { get; set; }
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        public string RegistrationId { get; internal set; }
    }

    public class NotificationHub
    {
        static readonly Dictionary<string, string[]> s_tags = new Dictionary<string, string[]>();

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
        }

        public void UnregisterAll(string pnsHandle)
        {
            lock (s_tags)
                s_tags.Remove(pnsHandle ?? "");
        }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            lock (s_tags)
                s_tags[pnsHandle ?? ""] = tags;
            return new Registration { RegistrationId = Guid.NewGuid().ToString() };
        }

        /// <summary>The hub's side of a push: is the device registered with this tag?</summary>
        public static bool IsRegistered(string pnsHandle, string tag)
        {
            lock (s_tags)
                return s_tags.TryGetValue(pnsHandle ?? "", out string[] tags) && tags.Contains(tag);
        }
    }
}
