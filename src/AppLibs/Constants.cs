/*
 * Holds the Google Maps API key as a compile-time string constant.
 */
namespace CabClients.AppLibs;

public class Constants
{
    public const string GoogleMapsApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
}
