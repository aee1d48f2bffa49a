/*
 * CustomPin adds a bindable ImageSource to a map pin, and CustomMapHandler turns the map's pins
 * into platform markers, using that image as the marker icon when it is present. CustomMapPins
 * removes any markers from an earlier build and then calls AddPins. Plain pins are added at once,
 * while custom pins wait for their image to load. The _markers list is shared between these calls
 * and the pending image callbacks. A callback compares the list it captured with the current field
 * to tell whether a rebuild has happened since it started.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Platform;
using IMap = Microsoft.Maui.Maps.IMap;

namespace MauiMaps;

public class CustomPin : Pin
{
    public static readonly BindableProperty ImageSourceProperty =
        BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(CustomPin), null, BindingMode.OneWay);

    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }
}

public class CustomMapHandler : MapHandler
{
    List<Marker> _markers;

    /// <summary>
    /// Does nothing unless the handler is a CustomMapHandler. Clearing _markers makes AddPins
    /// create a new list, so callbacks still running from the old build hold a different list and
    /// skip their pins.
    /// </summary>
    public static void CustomMapPins(IMapHandler handler, IMap map)
    {
        if (handler is CustomMapHandler customMapHandler)
        {
            if (customMapHandler._markers is null)
            {
                customMapHandler.AddPins(map.Pins);
            }
            else
            {
                foreach (var marker in customMapHandler._markers)
                {
                    marker.Remove();
                }
                customMapHandler._markers = null;
                customMapHandler.AddPins(map.Pins);
            }
        }
    }

    void AddPins(IEnumerable<IMapPin> mapPins)
    {
        // Returning here leaves _markers null, so the next CustomMapPins call takes the first
        // branch without removing anything.
        if (Map == null || MauiContext == null)
            return;

        if (_markers == null)
            _markers = new List<Marker>();
        // This reference is captured by the image callback below and later compared with the
        // field.
        List<Marker> markers = _markers;

        foreach (var pin in mapPins)
        {
            if (pin.ToHandler(MauiContext) is IMapPinHandler pinHandler)
            {
                var markerOption = pinHandler.PlatformView;
                if (pin is not CustomPin customPin)
                {
                    // Uses the options from the pin handler unchanged, so the marker keeps its
                    // default icon.
                    AddMarker(Map, pin, _markers, markerOption);
                }
                else
                {
                    // The marker appears only once loading finishes, so markers can be added in a
                    // different order from the pins.
                    customPin.ImageSource.LoadImage(MauiContext, result =>
                    {
                        // A rebuild since this load began has its own markers; this one is dropped.
                        if (markers != _markers)
                            return;
                        // If the result is null or not a bitmap drawable, the marker is still
                        // added with the default icon.
                        if (result?.Value is Android.Graphics.Drawables.BitmapDrawable bmp)
                        {
                            markerOption.SetIcon(BitmapDescriptorFactory.FromBitmap(bmp.Bitmap));
                        }
                        AddMarker(Map, pin, _markers, markerOption);
                    });
                }
            }
        }
    }

    void AddMarker(
        GoogleMap map,
        IMapPin pin,
        List<Marker> markers,
        MarkerOptions markerOption)
    {
        var marker = map.AddMarker(markerOption);
        // Stores the platform marker id on the pin, linking the pin to the marker it created.
        pin.MarkerId = marker.Id;
        markers.Add(marker);
    }
}
