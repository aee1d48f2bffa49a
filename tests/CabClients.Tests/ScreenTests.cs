/*
 * Drives the app's screens from end to end through the shared fixture. The fixture runs scripted
 * taps and typing with app.Do, reads the page, alert and popup on the UI thread, and reads or
 * edits the office server's data. Home and MiTaxiWith set up the two starting screens. The tests
 * then check what each action leaves on screen, on the server, in the local rows, in played sounds
 * or in posted notifications.
 */
using System.Text.Json.Nodes;
using CabClients.AppModel;
using CabClients.AppViews;
using AndroidX.Core.App;
using Microsoft.Maui.Maps.Handlers;
using Plugin.Maui.Audio;
using Device = DeviceStandIn.Device;

namespace CabClients.Tests;

[Collection("app")]
public class ScreenTests(AppFixture app)
{
    /// <summary>
    /// The fixture's device, which gives the current page, list rows, alert and popup.
    /// </summary>
    Device D => app.Device;

    /// <summary>
    /// Returns a deep clone of the server trip with this id, so assertions read a copy taken
    /// outside the Data callback. Single throws if the id is missing or appears twice.
    /// </summary>
    JsonObject ServerTrip(long id) =>
        app.Office.Data(data => (JsonObject)data["Trips"].AsArray().Single(t => (long)t["id"] == id).DeepClone());

    /// <summary>Logged in with the office's car types synced, on Home.</summary>
    async Task Home()
    {
        app.LaunchLoggedIn(office: 1);
        // The fee sync fills the car types; Home is ready once its list shows both of office 1's
        // types.
        await Gbl.FeeParams.CheckSvrVer();
        app.Do("open Mi Taxi", "open Home");
        app.WaitFor(() => D.Rows.Count == 2);
    }

    /// <summary>A trip of the rider's on the server, current in the app, shown in Mi Taxi.</summary>
    void MiTaxiWith(long id)
    {
        app.LaunchLoggedIn();
        app.Office.Data(data =>
        {
            // Seeds a trip for client 1 with both status fields PENDING, which is the status
            // lblStatus must then show.
            data["Trips"].AsArray().Add(new JsonObject { ["id"] = id, ["ClientId"] = 1, ["Status"] = "PENDING", ["AppStatus"] = "PENDING" });
            return true;
        });
        // Setting the current trip before opening Mi Taxi makes the page load this id from the
        // server.
        Gbl.Trip.Model = new AppTripModel { id = id };
        app.Do("open Mi Taxi");
        app.WaitFor(() => D.Page is ServicePage page && page.FindByName<Label>("lblStatus").Text == $"# {id} PENDING");
        app.Do("tap OK");
    }

    [Fact]
    public async Task AskATaxiSendsTheTripStoresItAndOpensMiTaxi()
    {
        await Home();
        // Asking with no destination must first raise the validation alert. The pickup field is
        // already filled from the device location, as the next check reads.
        app.Do("tap btnAsk");
        app.WaitFor(() => D.Alert != null);
        Assert.Equal("Escriba el destino y elija el tipo de vehículo.", D.Alert.Message);
        app.Do("ok");

        Assert.Equal("CALLE 72 45-10, EL PRADO, BARRANQUILLA, ATLANTICO", D.Ui.Run(() => D.Page.FindByName<Entry>("txtPickup").Text));
        // The double space typed in the destination reaches the server as one space. select 1
        // picks the type the server records as 2, VAN.
        app.Do("type txtDropOff centro  comercial", "select 1", "tap btnAsk");
        app.WaitFor(() => D.Page is ServicePage);
        long id = Gbl.Trip.Model.id;
        JsonObject sent = ServerTrip(id);
        Assert.Equal((1, "centro comercial", 2, "VAN", "APP", "PENDING"),
            ((int)sent["ClientId"], (string)sent["AddressToDropOff"], (int)sent["VehicleTypeId"], (string)sent["VehicleTypeName"], (string)sent["EditSource"], (string)sent["Status"]));
        // The locality sent must match the city in the pickup address shown above.
        Assert.Equal("BARRANQUILLA", (string)sent["AddressPickLocality"]);
        // The new trip is kept in the local rows as well as on the server.
        Assert.Contains(app.Rows<AppTripModel>(), t => t.id == id);
    }

    [Fact]
    public async Task CarTypeInfoShowsItsDescriptionAndIcon()
    {
        await Home();
        app.Do("row 1 info.png");
        var popup = Assert.IsType<TextViewPopup>(D.Popup);
        Assert.Equal("Camioneta, 7 pasajeros", D.Ui.Run(() => popup.FindByName<Label>("lblText").Text));
        // The icon URI is built under office 1's images path.
        Assert.EndsWith("/office1/images/van.png", D.Ui.Run(() => ((UriImageSource)popup.FindByName<Image>("imgIcon").Source).Uri.ToString()));
        app.Do("tap OK");
        Assert.Null(D.Popup);
    }

    [Fact]
    public void MiTaxiRefreshGivesTheNoticeOfAChangedStatus()
    {
        MiTaxiWith(701);
        // Changing the server trip while the page is open sets up a status change for the refresh
        // to find.
        app.Office.Data(data =>
        {
            var trip = data["Trips"].AsArray().Single(t => (long)t["id"] == 701);
            trip["AppStatus"] = "ONFRONT";
            trip["DriverName"] = "PEDRO";
            trip["VehiclePlate"] = "ABC123";
            return true;
        });
        // Cleared so the assertion sees only the sound played for this refresh.
        AudioManager.Played.Clear();
        app.Do("tap btnrefresh.png");
        var popup = Assert.IsType<InfoServicePopup>(D.Popup);
        Assert.Equal("Su taxi está al frente.", popup.LblMsg.Text);
        Assert.Contains("horn_double.wav", AudioManager.Played);
        Assert.Equal("👤 PEDRO", D.Ui.Run(() => D.Page.FindByName<Label>("lblDriver").Text));
        // The refreshed status is also saved to the local trip row.
        Assert.Equal("ONFRONT", app.Rows<AppTripModel>().Single(t => t.id == 701).AppStatus);
    }

    [Fact]
    public void MiTaxiCancelsTheTripAfterConfirming()
    {
        MiTaxiWith(702);
        // The first tap opens a confirmation; only after btnOk does the server trip become
        // CANCELED and the notice appear.
        app.Do("tap Cancelar Servicio", "tap btnOk");
        app.WaitFor(() => D.Popup is InfoServicePopup);
        Assert.Equal("CANCELED", (string)ServerTrip(702)["Status"]);
        Assert.Equal("Servicio cancelado.", ((InfoServicePopup)D.Popup).LblMsg.Text);
    }

    [Fact]
    public void NewPushTokenReachesTheServerAfterLogin()
    {
        app.Launch();
        // The push token arrives before login and must reach the user's server record once login
        // succeeds.
        app.Do("token tok-9", "type txtEmail ana@correo.com", "type txtPw 1234", "tap btnStart", "ok");
        app.WaitFor(() => app.Office.Data(data => (string)data["Users"][0]["App_FCM_Token"]) == "tok-9");
    }

    [Fact]
    public void PushMessagePostsTheNotificationAndRefreshesMiTaxi()
    {
        MiTaxiWith(703);
        app.Office.Data(data =>
        {
            data["Trips"].AsArray().Single(t => (long)t["id"] == 703)["AppStatus"] = "ONPICKUP";
            return true;
        });
        NotificationManagerCompat.Posted.Clear();
        // The message is title | body | data. The TripId extra travels in the notification's tap
        // intent back to MainActivity, and it also triggers a Mi Taxi refresh that finds ONPICKUP.
        app.Do("push Su taxi | Va en camino | TripId=703");
        app.WaitFor(() => D.Popup is InfoServicePopup popup && popup.LblMsg.Text == "Su taxi va en camino.");
        var (id, note) = Assert.Single(NotificationManagerCompat.Posted);
        Assert.Equal((MainActivity.NotificationID, MainActivity.Channel_ID, "Su taxi", "Va en camino"), (id, note.ChannelId, note.Title, note.Text));
        Assert.Equal(typeof(MainActivity), note.ContentIntent.Intent.Component);
        Assert.Equal("703", note.ContentIntent.Intent.Extras["TripId"]);

        // A second message while the first is still untapped: tapping it opens the new one.
        app.Do("push Su taxi | Llegó | TripId=704");
        Assert.Equal("704", NotificationManagerCompat.Posted[^1].Notification.ContentIntent.Intent.Extras["TripId"]);
    }

    [Fact]
    public async Task PickupPinBecomesOneMarkerWithItsImage()
    {
        await Home();
        // Reaches the native map behind the MAUI map control through its handler, on the UI
        // thread.
        Android.Gms.Maps.GoogleMap Map() => D.Ui.Run(() => ((IMapHandler)D.Page.FindByName<Microsoft.Maui.Controls.Maps.Map>("mapPickup").Handler).Map);
        app.WaitFor(() => Map().Markers.Count == 1);
        Assert.Equal("pin_pickup.png", Map().Markers[0].Icon.Bitmap.Name);

        // A new GPS fix, then leaving and returning to Home, must move the single pickup marker
        // rather than add a second one.
        app.Do("gps 11.5 -75.25", "open Mi Taxi", "open Home");
        app.WaitFor(() => Map().Markers.Count == 1 && Map().Markers[0].Position.Latitude == 11.5);
        Assert.Equal(-75.25, Map().Markers[0].Position.Longitude);
    }
}
