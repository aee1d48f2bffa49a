namespace CabClients.AppModel
{
    /// <summary>
    /// Server settings of the office (zone) in use; MauiProgram.SetServer fills them from UrlOffices.
    /// </summary>
    public static class AppConfigModel
    {
        /// <summary>
        /// Base URL of each office's server, by zone: 0 ALFA TEAM, 1 COLOMBIA-BAQ, 2 USA-NEW YORK.
        /// </summary>
        public static string[] UrlOffices { get; set; } = { "https://alfateam.example/", "https://baq.example/", "https://nyc.example/" };
        public static short Index { get; set; }
        public static string UrlApi { get; set; } = "https://alfateam.example/api/";
        public static string UrlPhotosPassengers { get; set; } = "https://alfateam.example/photos/passengers/";
        /// <summary>
        /// Base URL of the directions service that AppMod.GetDirections asks.
        /// </summary>
        public static string UrlDirections { get; set; } = "https://maps.googleapis.com/maps/api/";
    }
}
