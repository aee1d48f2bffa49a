/*
 * Contract to send a notification, optionally at a given time, receive one, and raise
 * NotificationReceived.
 */
namespace CabClients;

public interface INotificationManagerService
{
    event EventHandler NotificationReceived;

    void SendNotification(string title, string message, DateTime? notifyTime = null);
    void ReceiveNotification(string title, string message);
}
