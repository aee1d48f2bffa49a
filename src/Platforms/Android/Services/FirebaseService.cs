/*
 * Receives Firebase Cloud Messaging callbacks on Android. A new registration token is saved in
 * preferences. Each incoming message may post a system notification and then raises the static
 * GotNotification event. Message data pairs become intent extras, so tapping the notification
 * opens MainActivity carrying them. The channel ID and notification ID come from MainActivity, and
 * logging uses Gbl.LogTag. Each override and helper catches its own exceptions and logs only the
 * message.
 */
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using System;
using Firebase.Messaging;
using System.Collections.Generic;
using CabClients.AppModel;

namespace CabClients.Platforms.Android.Services
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseService : FirebaseMessagingService
    {
        #region Events
        // Static, so subscribers hear about messages from whichever service instance the system
        // created; the sender argument is the DateTime of the raise, not the service.
        public static event EventHandler GotNotification;
        static void OnGotNotification(EventArgs e)
        {
            // copy to avoid possible race condition
            var ev = GotNotification;
            // provide event data
            var data = DateTime.Now;
            // trigger event
            ev?.Invoke(data, e);
        }
        #endregion

        #region Constructors
        public FirebaseService()
        {
            try
            {
            }
            finally
            {
                // Logs each time the system constructs the service.
                global::Android.Util.Log.Info(Gbl.LogTag, "CabClients.Platforms.Android.Services.FirebaseService...");
            }
        }
        #endregion

        #region Overrides

        //Called when a token is generated
        public override void OnNewToken(string token)
        {
            try
            {
                global::Android.Util.Log.Info(Gbl.LogTag, "FCM:OnNewToken");
                base.OnNewToken(token);

                // Only the latest token is kept under the DeviceToken key; a new token replaces
                // the earlier value.
                if (Preferences.ContainsKey("DeviceToken"))
                {
                    Preferences.Remove("DeviceToken");
                    Console.WriteLine("FCM:Preferences.Remove: DeviceToken");
                }
                Preferences.Set("DeviceToken", token);

                global::Android.Util.Log.Info(Gbl.LogTag, "FCM:Preferences.Set: DeviceToken");
            }
            catch (Exception ex)
            {
                global::Android.Util.Log.Error(Gbl.LogTag, ex.Message);
            }
        }

        //Called when a message is received
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                base.OnMessageReceived(message);

                // GetNotification is null for data-only messages; they post no notification but
                // still raise the event.
                RemoteMessage.Notification objNoti = message.GetNotification();

                // SendNotification runs first, then ManageMessage. ManageMessage is async void, so
                // this method returns without waiting for its awaited work, but the event itself
                // is raised synchronously before that.
                if (objNoti != null)
                    SendNotification(objNoti.Body, objNoti.Title, message.Data);
                ManageMessage(message);
            }
            catch (Exception ex)
            {
                global::Android.Util.Log.Error(Gbl.LogTag, ex.Message);
            }
        }
        #endregion

        #region Methods

        private void SendNotification(string messageBody, string title, IDictionary<string, string> data)
        {
            try
            {
                var intent = new Intent(this, typeof(MainActivity));
                // ClearTop with SingleTop reuses an existing MainActivity at the top of the task
                // instead of starting another copy.
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

                // Each data pair is copied as a string extra; an empty data map leaves the intent
                // with only its flags.
                foreach (string key in data.Keys)
                {
                    string value = data[key];
                    intent.PutExtra(key, value);
                }

                // The fixed request code and notification ID mean each new message replaces the
                // previous notification and its intent; UpdateCurrent puts the new extras in it.
                var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NotificationID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

                var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.Channel_ID)
                    .SetContentTitle(title)
                    .SetSmallIcon(Resource.Drawable.Obtevan)
                    .SetContentText(messageBody)
                    .SetChannelId(MainActivity.Channel_ID)
                    .SetContentIntent(pendingIntent);
                // AutoCancel removes the notification when it is tapped. Max priority applies on
                // Android versions before notification channels; from then on the channel's
                // importance decides.
                notificationBuilder.SetAutoCancel(true);
                notificationBuilder.SetPriority((int)NotificationPriority.Max);

                var notificationManager = NotificationManagerCompat.From(this);
                notificationManager.Notify(MainActivity.NotificationID, notificationBuilder.Build());
            }
            catch (Exception ex)
            {
                global::Android.Util.Log.Error(Gbl.LogTag, ex.Message);
            }
        }

        private async void ManageMessage(RemoteMessage message)
        {
            try
            {
                // Subscribers run synchronously on this thread before the awaited task starts.
                OnGotNotification(EventArgs.Empty);

                await Task.Run(() =>
                {
                    return true;
                });

            }
            catch (Exception ex)
            {
                global::Android.Util.Log.Error(Gbl.LogTag, ex.Message);
            }

        }
        #endregion

    }
}
