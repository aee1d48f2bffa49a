// Stand-in for the taxi office's HTTP API (a server that cannot be had here). It does the real
// work on its own data: users, passwords and tokens, trips, photos and an error log live in
// DATA/data.json (made from seed-data.json; a person may edit it, e.g. a trip's Status stands in
// for dispatch and drivers), the fee tables of each office come from fees.json, and mail is
// printed to the console. Each office's base URL is /office{N}/ on this server. It also answers
// directions/json: a straight route between the two points, its great-circle length driven at
// a city speed of 25 km/h.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace OfficeStandIn
{
    public class OfficeServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        public static readonly string DefaultDataDir = Path.Combine(Path.GetTempPath(), "office-standin");
        const string Refused = "Usuario o clave errada.";

        readonly string dataFile, photoDir;
        readonly JsonObject fees;
        readonly object gate = new object();

        /// <summary>Mail sent, newest last, as (to, text).</summary>
        public List<(string To, string Text)> Outbox { get; } = new List<(string, string)>();

        OfficeServer(string dataDir)
        {
            dataFile = Path.Combine(dataDir, "data.json");
            photoDir = Path.Combine(dataDir, "photos");
            Directory.CreateDirectory(photoDir);
            string here = AppContext.BaseDirectory;
            if (!File.Exists(dataFile))
                File.Copy(Path.Combine(here, "seed-data.json"), dataFile);
            fees = JsonNode.Parse(File.ReadAllText(Path.Combine(here, "fees.json"))).AsObject();
        }

        public static WebApplication Create(string url, string dataDir) => Create(url, new OfficeServer(dataDir));

        public static WebApplication Create(string url, OfficeServer office)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            office.Map(app);
            return app;
        }

        public static OfficeServer Open(string dataDir) => new OfficeServer(dataDir);

        /// <summary>Reads the data file, lets change edit it and writes it back (edits by hand are seen).</summary>
        public T Data<T>(Func<JsonObject, T> change)
        {
            lock (gate)
            {
                var data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
                T result = change(data);
                File.WriteAllText(dataFile, data.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
                return result;
            }
        }

        static string Reply(bool ok, JsonNode data) =>
            new JsonObject { ["success"] = ok ? "true" : "false", ["data"] = data }.ToJsonString();

        void Mail(string to, string text)
        {
            lock (Outbox) Outbox.Add((to, text));
            Console.WriteLine($"[office] MAIL to {to}: {text}");
        }

        /// <summary>Email and password in a token made today with the app's key; null if not.</summary>
        static string[] OpenToken(JsonObject data, string token)
        {
            try
            {
                using Aes aes = Aes.Create();
                aes.Key = Encoding.UTF8.GetBytes((string)data["CryptoKey"]);
                aes.IV = new byte[16];
                string plain = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(token), aes.IV));
                string[] parts = plain.Split(';');
                return parts.Length == 3 && parts[2] == DateTime.Now.DayOfYear.ToString() ? parts : null;
            }
            catch (Exception) { return null; }
        }

        static JsonObject FindUser(JsonObject data, string email) =>
            data["Users"].AsArray().OfType<JsonObject>().FirstOrDefault(u => string.Equals((string)u["Email"], email, StringComparison.OrdinalIgnoreCase));

        /// <summary>The user whose e-mail and password the token carries.</summary>
        static JsonObject UserOf(JsonObject data, string token)
        {
            string[] parts = OpenToken(data, token ?? "");
            JsonObject user = parts == null ? null : FindUser(data, parts[0]);
            return user != null && (string)user["Password"] == parts[1] ? user : null;
        }

        static JsonObject WithoutPassword(JsonObject user)
        {
            var copy = user.DeepClone().AsObject();
            copy.Remove("Password");
            return copy;
        }

        static JsonObject TripOf(JsonObject data, JsonObject user, string tripId) =>
            data["Trips"].AsArray().OfType<JsonObject>().FirstOrDefault(t =>
                t["id"].ToString() == tripId?.Trim() && t["ClientId"].ToString() == user["Id"].ToString());

        static bool IsOpen(JsonObject trip) => !new[] { "CANCEL", "CANCELED", "FINISH" }.Contains((string)trip["Status"]);

        /// <summary>Maps a form post whose token must be a known user's.</summary>
        void MapUser(WebApplication app, string path, Func<JsonObject, JsonObject, IFormCollection, int, HttpRequest, string> handle)
        {
            app.MapPost("/office{office:int}/api/" + path, async (int office, HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                return Results.Text(Data(data =>
                {
                    JsonObject user = UserOf(data, form["Token"]);
                    return user == null ? Reply(false, Refused) : handle(data, user, form, office, request);
                }), "application/json");
            });
        }

        void Map(WebApplication app)
        {
            MapUser(app, "User/GetUser", (data, user, form, office, request) => Reply(true, WithoutPassword(user)));

            app.MapPost("/office{office:int}/api/User/SaveUser", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                return Results.Text(Data(data =>
                {
                    var sent = JsonNode.Parse(form["User"].ToString()).AsObject();
                    string email = ((string)sent["Email"] ?? "").Trim().ToLower();
                    if ((int)sent["Id"] == 0)
                    {
                        if (!email.Contains('@') || email.StartsWith('@') || email.EndsWith('@'))
                            return "Debe escribir una dirección de correo valida.";
                        if (FindUser(data, email) != null)
                            return "El correo ya está registrado.";
                        var users = data["Users"].AsArray();
                        int id = users.Select(u => (int)u["Id"]).DefaultIfEmpty(0).Max() + 1;
                        sent["Id"] = id;
                        sent["Email"] = email;
                        sent["Password"] = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
                        users.Add(sent);
                        Mail(email, $"Bienvenido, usuario # {id}. Su clave es {sent["Password"]}");
                        return id.ToString();
                    }
                    JsonObject user = UserOf(data, form["Token"]);
                    if (user == null || (int)user["Id"] != (int)sent["Id"])
                        return Refused;
                    foreach (var field in sent.ToList())
                        if (field.Key is not ("Id" or "Password" or "App_FCM_Token"))
                            user[field.Key] = field.Value?.DeepClone();
                    return user["Id"].ToString();
                }));
            });

            app.MapPost("/office{office:int}/api/User/GetPwByEmail", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                return Results.Text(Data(data =>
                {
                    string[] parts = OpenToken(data, form["Token"].ToString());
                    JsonObject user = parts == null ? null : FindUser(data, parts[0]);
                    if (user == null)
                        return "Correo no registrado.";
                    Mail((string)user["Email"], $"Su clave es {user["Password"]}");
                    return "OK";
                }));
            });

            MapUser(app, "User/SaveFMCToken", (data, user, form, office, request) =>
            {
                user["App_FCM_Token"] = form["FMCToken"].ToString();
                return Reply(true, "OK");
            });

            MapUser(app, "User/UploadPhoto", (data, user, form, office, request) =>
            {
                IFormFile file = form.Files["pFile"];
                if (file == null)
                    return Reply(false, "Sin foto.");
                using (var stream = File.Create(Path.Combine(photoDir, $"{user["Id"]}.jpg")))
                    file.CopyTo(stream);
                return Reply(true, "OK");
            });

            app.MapGet("/office{office:int}/photos/passengers/{name}", (string name) =>
            {
                string path = Path.Combine(photoDir, Path.GetFileName(name));
                return File.Exists(path) ? Results.File(path, "image/jpeg") : Results.NotFound();
            });

            MapUser(app, "Trip/AskTrip", (data, user, form, office, request) =>
            {
                var trip = JsonNode.Parse(form["Trip"].ToString()).AsObject();
                var trips = data["Trips"].AsArray();
                long id = trips.Select(t => (long)t["id"]).DefaultIfEmpty(0).Max() + 1;
                trip["id"] = id;
                trip["ClientId"] = (int)user["Id"];
                if (string.IsNullOrEmpty((string)trip["Status"]))
                    trip["Status"] = "PENDING";
                trips.Add(trip);
                return Reply(true, id);
            });

            MapUser(app, "Trip/GetTrip", (data, user, form, office, request) =>
            {
                JsonObject trip = TripOf(data, user, form["TripId"]);
                return trip == null ? Reply(false, "Servicio no encontrado.") : Reply(true, trip.DeepClone());
            });

            MapUser(app, "Trip/GetTripsList", (data, user, form, office, request) =>
                Reply(true, new JsonArray(data["Trips"].AsArray().OfType<JsonObject>()
                    .Where(t => t["ClientId"].ToString() == user["Id"].ToString() && IsOpen(t))
                    .Select(t => t.DeepClone()).ToArray())));

            MapUser(app, "Trip/CancelTrip", (data, user, form, office, request) =>
            {
                JsonObject trip = TripOf(data, user, form["TripId"]);
                if (trip == null || !IsOpen(trip))
                    return Reply(false, "Servicio no encontrado.");
                trip["Status"] = "CANCELED";
                trip["AppStatus"] = "CANCELED";
                return Reply(true, "OK");
            });

            MapUser(app, "Fees/GetFeesVer", (data, user, form, office, request) =>
                Reply(true, fees[form["pOfficeId"].ToString()]?["Version"]?.DeepClone()));

            MapUser(app, "Fees/GetFeesGrl", (data, user, form, office, request) =>
                Reply(true, fees[form["pOfficeId"].ToString()]?["Fees"]?.DeepClone()));

            MapUser(app, "Fees/GetFeesByCarType", (data, user, form, office, request) =>
            {
                var cars = fees[office.ToString()]["Cars"].DeepClone().AsArray();
                foreach (var car in cars)
                    car["ImageUrl"] = $"{request.Scheme}://{request.Host}/office{office}/images/{car["ImageUrl"]}";
                return Reply(true, cars);
            });

            MapUser(app, "Fees/GetFeesHolydays", (data, user, form, office, request) =>
                Reply(true, fees[office.ToString()]["Holidays"].DeepClone()));

            // Every answer has status OK and holds one leg with a single straight step between the
            // two given points, whatever they are; a road routing service returns steps along
            // streets instead.
            app.MapGet("/directions/json", (string origin, string destination) =>
            {
                double[] a = origin.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                double[] b = destination.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                double Rad(double degrees) => degrees * Math.PI / 180;
                double h = Math.Pow(Math.Sin(Rad(b[0] - a[0]) / 2), 2) + Math.Cos(Rad(a[0])) * Math.Cos(Rad(b[0])) * Math.Pow(Math.Sin(Rad(b[1] - a[1]) / 2), 2);
                long meters = (long)Math.Round(2 * 6371000 * Math.Asin(Math.Sqrt(h)));
                long seconds = (long)Math.Round(meters / (25 / 3.6));
                JsonObject Point(double[] p) => new JsonObject { ["lat"] = p[0], ["lng"] = p[1] };
                var leg = new JsonObject
                {
                    ["distance"] = new JsonObject { ["text"] = $"{meters / 1000.0:0.0} km", ["value"] = meters },
                    ["duration"] = new JsonObject { ["text"] = $"{Math.Max(1, seconds / 60)} min", ["value"] = seconds },
                    ["steps"] = new JsonArray(new JsonObject { ["start_location"] = Point(a), ["end_location"] = Point(b) }),
                };
                return Results.Text(new JsonObject { ["routes"] = new JsonArray(new JsonObject { ["legs"] = new JsonArray(leg) }), ["status"] = "OK" }.ToJsonString(), "application/json");
            });

            app.MapPost("/office{office:int}/api/Client/LogError", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                return Results.Text(Data(data =>
                {
                    data["Log"].AsArray().Add($"{DateTime.Now:s} {form["Message"]}");
                    return Reply(true, "OK");
                }));
            });
        }
    }
}
