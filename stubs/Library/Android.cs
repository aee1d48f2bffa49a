// Stand-in for the Android, AndroidX and Firebase types that Platforms/Android uses; no Android
// runs on this project's machines. Notifications posted through NotificationManagerCompat are
// recorded in NotificationManagerCompat.Posted, as the phone's shade would show them.
using Android.Content;
using Android.Runtime;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Both methods write to the console and return 0, unlike Android's Log, which returns the
        /// number of bytes written.
        /// </summary>
        public static int Info(string tag, string msg) { Console.WriteLine($"I/{tag}: {msg}"); return 0; }
        public static int Error(string tag, string msg) { Console.WriteLine($"E/{tag}: {msg}"); return 0; }
    }
}

namespace Android.Media
{
    // Android.Media is imported by FirebaseService; nothing of it is called.
    internal static class Namespace { }
}

namespace Android.Content
{
    public class Context { }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, SingleTop = 0x20000000 }

    public class Intent
    {
        public Intent(Context packageContext, Type type) => Component = type;
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
    }

    public class Application : Context { }
    public class Activity : Context { }
    public class Service : Context { }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, Immutable = 0x4000000, UpdateCurrent = 0x8000000 }

    public enum NotificationPriority { Default = 0, High = 1, Max = 2 }

    public enum NotificationImportance { Default = 3, High = 4 }

    public class PendingIntent
    {
        public Intent Intent { get; private set; }
        public PendingIntentFlags Flags { get; private set; }

        static readonly Dictionary<(int, Type), PendingIntent> made = new Dictionary<(int, Type), PendingIntent>();

        /// <summary>
        /// As on Android, one made before for the same request code and activity is handed back,
        /// with its old extras unless UpdateCurrent is asked for.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // OneShot has no effect here, and UpdateCurrent swaps the whole stored Intent, its
            // flags included, unlike Android, which keeps the Intent and replaces only its extras.
            lock (made)
            {
                if (!made.TryGetValue((requestCode, intent.Component), out PendingIntent pending))
                    made[(requestCode, intent.Component)] = pending = new PendingIntent { Intent = intent, Flags = flags };
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    pending.Intent = intent;
                return pending;
            }
        }
    }

    public class NotificationChannel
    {
        /// <summary>
        /// The importance argument is not kept, unlike Android, which stores it on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }
        public string Id { get; }
        public string Name { get; }
    }

    public class Notification
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public string ChannelId { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public int Priority { get; internal set; }
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) => notification.ChannelId = channelId;

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetPriority(int priority) { notification.Priority = priority; return this; }
            /// <summary>
            /// Build hands back the builder's one Notification, so setters called after Build still
            /// change it and a second Build gives the same object, unlike AndroidX, which builds a
            /// new Notification each time.
            /// </summary>
            public Notification Build() => notification;
        }
    }

    public class NotificationManagerCompat
    {
        static readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        /// <summary>Notifications shown, oldest first, with the id each was posted under.</summary>
        public static List<(int Id, Notification Notification)> Posted { get; } = new List<(int, Notification)>();

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels) channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            lock (channels)
            {
                // As on Android 8 and later, a notification for a channel never created is dropped.
                if (!channels.ContainsKey(notification.ChannelId ?? ""))
                {
                    Android.Util.Log.Error("NotificationService", "No Channel found for " + notification.ChannelId);
                    return;
                }
            }
            // Each call adds an entry, even for an id already posted, unlike Android, which
            // replaces the notification shown under that id.
            lock (Posted) Posted.Add((id, notification));
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        readonly Notification notification;

        public RemoteMessage(string title, string body, IDictionary<string, string> data)
        {
            notification = title == null && body == null ? null : new Notification(title, body);
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }
            public string Title { get; }
            public string Body { get; }
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Microsoft.Maui
{
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Maui.Hosting;

    /// <summary>Android's application object: OnCreate builds the MauiApp and resolves the app.</summary>
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        public static MauiApplication Current { get; private set; }
        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        public virtual void OnCreate()
        {
            Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
        }
    }

    /// <summary>Android's activity: OnCreate asks the app for its window and shows it.</summary>
    public class MauiAppCompatActivity : Android.App.Activity
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            var app = MauiApplication.Current;
            var context = new MauiContext(app.Services);
            IWindow window = app.Application.CreateWindow(new ActivationState(context));
            var handler = new WindowHandler();
            handler.SetMauiContext(context);
            window.Handler = handler;
            window.Created();
            window.Activated();
        }

        /// <summary>The window's handler: its MauiContext is what the window's pages find.</summary>
        class WindowHandler : Microsoft.Maui.Handlers.ElementHandler<IWindow, object>
        {
            public WindowHandler() : base(new PropertyMapper<IWindow, WindowHandler>(ElementMapper)) { }

            protected override object CreatePlatformElement() => new object();
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>The resource ids the Android build generates from Resources/.</summary>
    public class ResourceConstant
    {
        public class Drawable
        {
            public const int Obtevan = 0x7f080000;
        }
    }
}
