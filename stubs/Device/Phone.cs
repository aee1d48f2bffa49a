// Part of the device stand-in: the phone's Essentials services, installed where MAUI looks for
// them (their setters are internal, so by reflection). Files live in a folder of the device;
// preferences are kept in a file; the GPS position, its address and the camera's next photo are
// settings that commands change; the network is always up.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace DeviceStandIn
{
    public class Phone : IFileSystem, IPreferences, IConnectivity, IGeolocation, IGeocoding, IMediaPicker
    {
        readonly string prefsFile;
        readonly string packageDir = Path.Combine(AppContext.BaseDirectory, "AppPackage");
        readonly Dictionary<string, string> prefs;

        public Phone(string folder)
        {
            AppDataDirectory = Path.Combine(folder, "data");
            CacheDirectory = Path.Combine(folder, "cache");
            Directory.CreateDirectory(AppDataDirectory);
            Directory.CreateDirectory(CacheDirectory);
            prefsFile = Path.Combine(folder, "preferences.json");
            prefs = File.Exists(prefsFile)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(prefsFile))
                : new Dictionary<string, string>();
        }

        /// <summary>GPS position; null means no fix.</summary>
        public Location Position { get; set; } = new Location(10.9878, -74.7889);
        public Placemark Address { get; set; } = new Placemark
        {
            Thoroughfare = "CALLE 72", SubThoroughfare = "45-10", SubLocality = "EL PRADO",
            Locality = "BARRANQUILLA", AdminArea = "ATLANTICO",
        };
        /// <summary>File the camera returns next; null means the rider cancels.</summary>
        public string NextPhoto { get; set; }

        public void Install(UiLoop ui)
        {
            SetService(typeof(FileSystem), "SetCurrent");
            SetService(typeof(Preferences), "SetDefault");
            SetService(typeof(Connectivity), "SetCurrent");
            SetService(typeof(Geolocation), "SetDefault");
            SetService(typeof(Geocoding), "SetCurrent");
            SetService(typeof(MediaPicker), "SetDefault");
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(null, new object[] { (Func<bool>)(() => ui.IsMainThread), (Action<Action>)ui.Post });
            Microsoft.Maui.Dispatching.DispatcherProvider.SetCurrent(ui);
            Microsoft.Maui.Controls.DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new FontSizes());
        }

        /// <summary>The sizes Android gives the named font sizes (Large, Medium...).</summary>
        class FontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
        {
            public double GetNamedSize(Microsoft.Maui.Controls.NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                Microsoft.Maui.Controls.NamedSize.Micro => 10,
                Microsoft.Maui.Controls.NamedSize.Small or Microsoft.Maui.Controls.NamedSize.Default => 14,
                Microsoft.Maui.Controls.NamedSize.Medium => 17,
                Microsoft.Maui.Controls.NamedSize.Large => 22,
                Microsoft.Maui.Controls.NamedSize.Title => 24,
                Microsoft.Maui.Controls.NamedSize.Header => 96,
                Microsoft.Maui.Controls.NamedSize.Caption => 12,
                _ => 16,
            };
        }

        void SetService(Type type, string setter) =>
            type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, new object[] { this });

        // Files
        public string AppDataDirectory { get; }
        public string CacheDirectory { get; }
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(packageDir, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(packageDir, filename)));

        // Preferences
        public bool ContainsKey(string key, string sharedName = null) { lock (prefs) return prefs.ContainsKey(key); }
        public void Remove(string key, string sharedName = null) { lock (prefs) { prefs.Remove(key); SavePrefs(); } }
        public void Clear(string sharedName = null) { lock (prefs) { prefs.Clear(); SavePrefs(); } }
        /// <summary>
        /// Every sharedName is ignored, so all callers share one store, unlike MAUI, which keeps a
        /// separate store for each sharedName.
        /// </summary>
        public void Set<T>(string key, T value, string sharedName = null) { lock (prefs) { prefs[key] = Convert.ToString(value); SavePrefs(); } }
        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            lock (prefs)
                return prefs.TryGetValue(key, out string text) ? (T)Convert.ChangeType(text, typeof(T)) : defaultValue;
        }
        void SavePrefs() => File.WriteAllText(prefsFile, JsonSerializer.Serialize(prefs));

        // Network
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
        /// <summary>
        /// This is never raised, because access is fixed at Internet; MAUI raises it when the
        /// network changes.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // GPS and addresses
        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Position);
        /// <summary>
        /// The request and the token are ignored, and Position comes back at once, including null
        /// when it is set to null.
        /// </summary>
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Position);
        public bool IsEnabled => true;
        public bool IsListeningForeground => false;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;
        /// <summary>
        /// No foreground listening starts here: the call returns false, and LocationChanged is
        /// never raised.
        /// </summary>
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
        public void StopListeningForeground() { }
        /// <summary>
        /// The coordinates are ignored and the Address setting comes back, or nothing when it is
        /// null, unlike MAUI, which reverse-geocodes them.
        /// </summary>
        public Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
            Task.FromResult<IEnumerable<Placemark>>(Address == null ? Array.Empty<Placemark>() : new[] { Address });
        /// <summary>
        /// The address text is ignored in the same way, and the current Position comes back.
        /// </summary>
        public Task<IEnumerable<Location>> GetLocationsAsync(string address) =>
            Task.FromResult<IEnumerable<Location>>(Position == null ? Array.Empty<Location>() : new[] { Position });

        // Camera
        public bool IsCaptureSupported => true;
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            string photo = NextPhoto;
            NextPhoto = null;
            return Task.FromResult(photo == null ? null : new FileResult(photo));
        }
        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => CapturePhotoAsync(options);
        /// <summary>
        /// These throw here, unlike MAUI, which opens the system picker or camera.
        /// </summary>
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
    }
}
