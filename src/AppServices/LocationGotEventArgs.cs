/*
 * Event data carrying a device location, which starts as an empty Location.
 */
namespace CabClients.AppServices
{
    //-----------------------------------
    public class LocationGotEventArgs : EventArgs
    {
        public Microsoft.Maui.Devices.Sensors.Location MyLocation { get; set; } = new Microsoft.Maui.Devices.Sensors.Location();
    }
}
