using CabClients.AppModel;
using MauiMaps;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Maps.Handlers;

namespace CabClients;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>()
            .UseMauiMaps()
            .ConfigureMauiHandlers(handlers => handlers.AddHandler<Microsoft.Maui.Controls.Maps.Map, CustomMapHandler>());
        // The map's pins are drawn by CustomMapHandler, with each CustomPin's own image.
        MapHandler.Mapper.ModifyMapping(nameof(Microsoft.Maui.Maps.IMap.Pins), (handler, map, _) => CustomMapHandler.CustomMapPins(handler, map));
        return builder.Build();
    }

    /// <summary>
    /// Empties the app's cache folder (photos taken, downloads).
    /// </summary>
    public static async Task CacheDeleteAll()
    {
        await Task.Run(() =>
        {
            var cache = new DirectoryInfo(FileSystem.CacheDirectory);
            foreach (FileInfo file in cache.GetFiles())
                file.Delete();
            foreach (DirectoryInfo dir in cache.GetDirectories())
                dir.Delete(true);
        });
    }

    /// <summary>
    /// Points the app at the server of the office (zone) given.
    /// </summary>
    public static void SetServer(short pOffice)
    {
        string url = AppConfigModel.UrlOffices[pOffice];
        AppConfigModel.Index = pOffice;
        AppConfigModel.UrlApi = url + "api/";
        AppConfigModel.UrlPhotosPassengers = url + "photos/passengers/";
    }
}
