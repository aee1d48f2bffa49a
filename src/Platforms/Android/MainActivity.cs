/*
 * Android launcher activity; on creation it registers the high-importance notification channel
 * that trip notifications are posted to.
 */
using Microsoft.Maui;
using Android.App;
using Android.OS;
using AndroidX.Core.App;

namespace CabClients;

[Activity(MainLauncher = true)]
public class MainActivity : MauiAppCompatActivity
{
    /// <summary>
    /// Channel of the trip notifications that FirebaseService posts.
    /// </summary>
    public const string Channel_ID = "trips";
    public const int NotificationID = 100;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        CreateNotificationChannel();
    }

    void CreateNotificationChannel()
    {
        // Creating a channel whose id already exists does not add a second one, so repeating this
        // on each OnCreate leaves one channel.
        var channel = new NotificationChannel(Channel_ID, "Servicios", NotificationImportance.High);
        NotificationManagerCompat.From(this).CreateNotificationChannel(channel);
    }
}
