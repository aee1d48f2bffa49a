// Stand-in for Microsoft.Maui.Controls.Maps, its handlers and the Play-services map types,
// which no registry here serves. The native map is a list of markers (GoogleMap.Markers) that
// the device and tests read; an image loads as a bitmap that keeps its file name.
using System.Collections.ObjectModel;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Maps.Handlers;

[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Controls.Maps")]

namespace Android.Graphics
{
    public class Bitmap
    {
        public Bitmap(string name) => Name = name;
        public string Name { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) => Bitmap = bitmap;
        public Bitmap Bitmap { get; }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class BitmapDescriptor
    {
        internal BitmapDescriptor(Android.Graphics.Bitmap bitmap) => Bitmap = bitmap;
        public Android.Graphics.Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image) => new BitmapDescriptor(image);
    }

    public class MarkerOptions
    {
        public string Title { get; private set; }
        public LatLng Position { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, string id, MarkerOptions options)
        {
            this.map = map;
            Id = id;
            Title = options.Title;
            Position = options.Position;
            Icon = options.Icon;
        }

        public string Id { get; }
        public string Title { get; }
        public LatLng Position { get; }
        public BitmapDescriptor Icon { get; }

        public void Remove()
        {
            lock (map.Markers) map.Markers.Remove(this);
        }
    }
}

namespace Android.Gms.Maps
{
    public class GoogleMap
    {
        int next;

        /// <summary>The markers on the map now.</summary>
        public List<Marker> Markers { get; } = new List<Marker>();

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, "m" + next++, options);
            lock (Markers) Markers.Add(marker);
            return marker;
        }
    }
}

namespace Microsoft.Maui.Maps
{
    public interface IMapPin : IElement
    {
        Location Location { get; }
        string Label { get; }
        string Address { get; }
        object MarkerId { get; set; }
    }

    public interface IMap : IView
    {
        IList<IMapPin> Pins { get; }
    }
}

namespace Microsoft.Maui.Maps.Handlers
{
    using Microsoft.Maui.Handlers;

    public interface IMapHandler : IViewHandler
    {
        GoogleMap Map { get; }
    }

    public interface IMapPinHandler : IElementHandler
    {
        new MarkerOptions PlatformView { get; }
    }

    public class MapHandler : ViewHandler<IMap, object>, IMapHandler
    {
        /// <summary>
        /// This mapper has no entry for Pins, so unless one is appended, the Pins change that Map
        /// reports places no markers on the GoogleMap; MAUI's own handler adds a marker for each
        /// pin.
        /// </summary>
        public static IPropertyMapper<IMap, IMapHandler> Mapper = new PropertyMapper<IMap, IMapHandler>(ViewMapper);

        public MapHandler() : base(Mapper) { }

        public GoogleMap Map { get; private set; }

        /// <summary>
        /// The GoogleMap exists as soon as the platform view is made, unlike MAUI's handler, which
        /// gets it later once the native map reports ready.
        /// </summary>
        protected override object CreatePlatformView() => Map = new GoogleMap();
    }

    public class MapPinHandler : ElementHandler<IMapPin, MarkerOptions>, IMapPinHandler
    {
        /// <summary>
        /// Address has no entry, so markers get no snippet, unlike MAUI, which maps it too.
        /// </summary>
        public static IPropertyMapper<IMapPin, IMapPinHandler> Mapper = new PropertyMapper<IMapPin, IMapPinHandler>(ElementMapper)
        {
            [nameof(IMapPin.Location)] = (handler, pin) => handler.PlatformView.SetPosition(new LatLng(pin.Location?.Latitude ?? 0, pin.Location?.Longitude ?? 0)),
            [nameof(IMapPin.Label)] = (handler, pin) => handler.PlatformView.SetTitle(pin.Label),
        };

        public MapPinHandler() : base(Mapper) { }

        protected override MarkerOptions CreatePlatformElement() => new MarkerOptions();
    }
}

namespace Microsoft.Maui.Controls.Maps
{
    public class Pin : Element, IMapPin
    {
        public Location Location { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public object MarkerId { get; set; }
    }

    public class Map : View, Microsoft.Maui.Maps.IMap
    {
        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();

        public Map() => pins.CollectionChanged += (s, e) => Handler?.UpdateValue(nameof(Microsoft.Maui.Maps.IMap.Pins));

        public IList<Pin> Pins => pins;

        IList<IMapPin> Microsoft.Maui.Maps.IMap.Pins => pins.Cast<IMapPin>().ToList();
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Maui.Controls.Maps;
    using Microsoft.Maui.Hosting;

    public static class MapsHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder) =>
            builder.ConfigureMauiHandlers(handlers =>
            {
                handlers.AddHandler<Map, MapHandler>();
                handlers.AddHandler<Pin, MapPinHandler>();
            });
    }
}

namespace Microsoft.Maui.Platform
{
    using Android.Graphics.Drawables;

    public static class ImageSourceLoadExtensions
    {
        /// <summary>A file image loads as a bitmap named after the file; other sources give no result.</summary>
        public static void LoadImage(this IImageSource source, IMauiContext mauiContext, Action<IImageSourceServiceResult<Drawable>> finished)
        {
            // The file is never opened, so a missing or unreadable file still gives a bitmap,
            // unlike MAUI's loader, which decodes the image.
            finished(source is IFileImageSource file
                ? new ImageResult(new BitmapDrawable(new Android.Graphics.Bitmap(file.File)))
                : null);
        }

        class ImageResult : IImageSourceServiceResult<Drawable>
        {
            public ImageResult(Drawable value) => Value = value;
            public Drawable Value { get; }
            public bool IsResampled => false;
            public bool IsResolutionDependent => false;
            public bool IsDisposed { get; private set; }
            public void Dispose() => IsDisposed = true;
        }
    }
}
