using System.Text.Json.Nodes;
using CabClients.AppModel;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Storage;
using Device = DeviceStandIn.Device;

namespace CabClients.Tests;

[Collection("app")]
public class AppFlowTests(AppFixture app)
{
    Device D => app.Device;

    /// <summary>
    /// The test waits for the alert, compares its text exactly, then dismisses it with the "ok"
    /// command.
    /// </summary>
    void AlertSays(string text)
    {
        app.WaitFor(() => D.Alert != null);
        Assert.Equal(text, D.Alert.Message);
        app.Do("ok");
    }

    /// <summary>
    /// ClientId 1 is the seed rider that LaunchLoggedIn stores, so the trip shows in that rider's
    /// lists; the true is returned only because Data needs a result.
    /// </summary>
    void AddTrip(long id, string status) => app.Office.Data(data =>
    {
        data["Trips"].AsArray().Add(new JsonObject
        {
            ["id"] = id, ["ClientId"] = 1, ["ClientName"] = "ANA TORRES", ["Status"] = status,
            ["AddressToPickup"] = "CALLE 72", ["AddressToDropOff"] = "CENTRO", ["PriceTotal"] = 9000,
        });
        return true;
    });

    [Fact]
    public void StartWithNobodyLoggedInEmptiesTheCacheAndShowsLogin()
    {
        // This file is put in the cache before launch; starting with nobody stored must remove it.
        File.WriteAllText(Path.Combine(FileSystem.CacheDirectory, "old.jpg"), "x");
        app.Launch();
        app.WaitFor(() => D.Page is Login);
        Assert.Empty(Directory.GetFileSystemEntries(FileSystem.CacheDirectory));
    }

    [Fact]
    public void StartWithAStoredRiderRefreshesItFromTheServer()
    {
        // The stored name starts empty, so the row reading "ANA TORRES" shows the server's copy
        // was written back; the stored office 2 also picks the office2 API URL.
        app.LaunchLoggedIn(office: 2);
        app.WaitFor(() => app.Rows<AppUserModel>().Single().Name == "ANA TORRES");
        Assert.IsType<MainPage>(D.Page);
        Assert.EndsWith("/office2/api/", AppConfigModel.UrlApi);
    }

    [Fact]
    public void StartWithARefusedRiderShowsLogin()
    {
        // The stored password does not match the seed rider's "1234", so the start-up check
        // refuses the rider and falls back to Login.
        app.Launch(new AppUserModel { Id = 1, Email = "ana@correo.com", Password = "vieja" });
        app.WaitFor(() => D.Page is Login);
    }

    [Fact]
    public void ZoneRadioButtonsChooseTheOfficeServer()
    {
        app.Launch();
        // Checking "USA-NEW YORK" selects index 2, so the API and photo URLs switch to office2;
        // "ALFA TEAM" on the sign-up page switches them back to office0.
        app.Do("check USA-NEW YORK");
        Assert.Equal(2, AppConfigModel.Index);
        Assert.EndsWith("/office2/api/", AppConfigModel.UrlApi);
        Assert.EndsWith("/office2/photos/passengers/", AppConfigModel.UrlPhotosPassengers);
        app.Do("tap btnRegister", "check ALFA TEAM");
        Assert.IsType<Logup>(D.Page);
        Assert.EndsWith("/office0/api/", AppConfigModel.UrlApi);
    }

    [Fact]
    public void LogInStoresTheRiderAndTheOfficeFeesThenGoesHome()
    {
        app.Launch();
        app.Do("check COLOMBIA-BAQ", "type txtEmail ana@correo.com", "type txtPw 1234", "tap btnStart");
        // Logging in on office 1 pulls that office's fee tables, and the alert reports the version
        // it received.
        AlertSays("Tarifas actualizadas, versión 5.");
        app.WaitFor(() => D.Page is MainPage);
        Assert.Equal("ANA TORRES", app.Rows<AppUserModel>().Single().Name);
        AppFeesModel fees = app.Rows<AppFeesModel>().Single();
        // Stored raw, FeeCompanyX100 stays 1250; only the data class's Read scales it down.
        Assert.Equal((1, 5, 1250m), (fees.OfficeId, fees.FeesVer, fees.FeeCompanyX100));
        Assert.Equal(new[] { 1, 2 }, app.Rows<FeesByCarModel>().Select(c => c.VehicleType).Order());
        Assert.Equal(2, app.Rows<AppFeesHolydayModel>().Count);
    }

    [Fact]
    public void LogInWithAWrongPasswordShowsTheServersText()
    {
        app.Launch();
        app.Do("type txtEmail ana@correo.com", "type txtPw 9999", "tap btnStart");
        // The server's refusal text is shown as is, and no rider is stored.
        AlertSays("Usuario o clave errada.");
        Assert.IsType<Login>(D.Page);
        Assert.Empty(app.Rows<AppUserModel>());
    }

    [Fact]
    public void RecoverPasswordMailsItOrAsksForAValidEmail()
    {
        app.Launch();
        // An address without "@" is refused with this alert, and no password mail is sent.
        app.Do("type txtEmail ana.correo.com", "tap btnForget");
        AlertSays("Debe escribir una dirección de correo valida.");
        app.Do("type txtEmail ana@correo.com", "tap btnForget");
        AlertSays("De 1 a 5 minutos recibira su clave por este mismo correo.");
        // For a registered address, the server mails the current password, so the outbox holds
        // "1234".
        Assert.Contains(app.Office.Outbox, m => m.To == "ana@correo.com" && m.Text.Contains("1234"));
    }

    [Fact]
    public void SignUpRegistersTheRiderAndReturnsToLogin()
    {
        app.Launch();
        // The doubled space and the mixed-case e-mail check that the name is joined, spaced and
        // upper-cased by the app, and that the server stores the address in lower case.
        app.Do("tap btnRegister", "type txtFirstName luis  alberto", "type txtLastName paz", "type txtAddress cra 5",
               "type txtPhone 300555", "type txtEmail Luis@Correo.com", "tap ENVIAR");
        app.WaitFor(() => D.Alert != null);
        Assert.Matches("^Usuario registrado # [0-9]+, espere mensajes para iniciar sesión.$", D.Alert.Message);
        app.Do("ok");
        app.WaitFor(() => D.Page is Login);
        var user = app.Office.Data(data => data["Users"].AsArray().Single(u => (string)u["Email"] == "luis@correo.com"));
        Assert.Equal("LUIS ALBERTO PAZ", (string)user["Name"]);
        // The server draws a random six-digit password, so the test reads it from the stored user
        // instead of expecting a fixed value.
        Assert.Contains(app.Office.Outbox, m => m.To == "luis@correo.com" && m.Text.Contains((string)user["Password"]));
    }

    [Fact]
    public void MisDatosShowsTheRiderAndSavesEditsAfterConfirming()
    {
        app.LaunchLoggedIn();
        app.Do("open Mis Datos");
        var page = Assert.IsType<ProfilePage>(D.Page);
        Assert.Equal("Client # 1", page.FindByName<Entry>("txtNumber").Text);
        Assert.Equal("ANA", page.FindByName<Entry>("txtFirstName").Text);
        // The photo URL is the office's passenger photo base plus the rider's Id and ".jpg".
        Assert.Equal(AppConfigModel.UrlPhotosPassengers + "1.jpg", ((UriImageSource)page.FindByName<Image>("ImgUserFace").Source).Uri.ToString());

        // The leading, trailing and repeated spaces must be trimmed and collapsed, and the name
        // upper-cased to "ANA MARIA", but only after the confirmation popup is accepted.
        app.Do("tap edit.png", "type txtFirstName  ana   maria ", "tap btnSave");
        Assert.IsType<AppViews.ConfirmPopup>(D.Popup);
        app.Do("tap btnOk");
        AlertSays("Usuario actualizado # 1. Vuelva a abrir la aplicación");
        Assert.Equal("ANA MARIA", app.Office.Data(data => (string)data["Users"][0]["FirstName"]));
    }

    [Fact]
    public async Task MisDatosUploadsThePhotoServedAtTheRidersUrl()
    {
        app.LaunchLoggedIn();
        app.Do("open Mis Datos");
        var page = (ProfilePage)D.Page;
        // The bytes sent must come back unchanged from the URL the profile page uses for the
        // rider's photo.
        await page.UploadPhoto(new MemoryStream(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }));
        byte[] served = await new HttpClient().GetByteArrayAsync(AppConfigModel.UrlPhotosPassengers + "1.jpg");
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, served);
    }

    [Fact]
    public void MisViajesListsShowsAndCancelsTrips()
    {
        AddTrip(501, "PENDING");
        app.LaunchLoggedIn();
        app.Do("open Mis Viajes");
        int row = -1;
        // The list fills from the server after the page opens, so the row index is captured inside
        // the poll and then reused by the row commands.
        app.WaitFor(() => (row = D.Rows.ToList().FindIndex(c => ((TripListViewItem)c.BindingContext).Id == 501)) >= 0);

        app.Do($"row {row} Ver");
        Assert.Contains("501", D.Ui.Run(() => ((AppViews.TextViewPopup)D.Popup).FindByName<Label>("lblText").Text));
        // After "Cancelar" is confirmed, the server marks the trip CANCELED, and since the list
        // shows only open trips, the row disappears.
        app.Do("tap OK", $"row {row} Cancelar", "tap btnOk");
        app.WaitFor(() => D.Rows.All(c => ((TripListViewItem)c.BindingContext).Id != 501));
        Assert.Equal("CANCELED", app.Office.Data(data => (string)data["Trips"].AsArray().Single(t => (long)t["id"] == 501)["Status"]));
    }

    [Fact]
    public void MisViajesWithoutOpenTripsShowsSinServicios()
    {
        app.Office.Data(data =>
        {
            // With every server trip finished, the list request returns nothing, and the app shows
            // a single placeholder row instead of an empty list.
            foreach (var trip in data["Trips"].AsArray())
                trip["Status"] = "FINISH";
            return true;
        });
        app.LaunchLoggedIn();
        app.Do("open Mis Viajes");
        app.WaitFor(() => D.Rows.Count == 1);
        Assert.Equal("SIN SERVICIOS", ((TripListViewItem)D.Rows[0].BindingContext).Status);
    }

    [Fact]
    public void AcercaDeShowsVersionAndYear()
    {
        app.LaunchLoggedIn();
        app.Do("open Acerca De");
        var page = Assert.IsType<AboutPage>(D.Page);
        Assert.Equal("V.2025.02.12.1", page.FindByName<Label>("lblVersion").Text);
        // The version text is fixed, but the year comes from the clock, so the test compares it to
        // the current year.
        Assert.Equal("© " + DateTime.Now.Year, page.FindByName<Label>("lblTime").Text);
    }

    [Fact]
    public async Task FeeSyncStoresANewerVersionAndDropsWhatIsNoLongerSent()
    {
        app.LaunchLoggedIn(office: 1);
        var db = new AppData.SQLiteHelper().db;
        // A stale local version 1 makes CheckSvrVer fetch version 5; the MOTO car type and the
        // holiday the server does not send must be deleted by that sync.
        await db.ExecuteAsync("UPDATE Fees SET FeesVer = 1");
        await db.InsertOrReplaceAsync(new FeesByCarModel { VehicleType = 9, Name = "MOTO" });
        await db.InsertOrReplaceAsync(new AppFeesHolydayModel { Holiday = "2026-01-01" });

        Assert.Equal("Tarifas actualizadas, versión 5.", await Gbl.FeeParams.CheckSvrVer());
        Assert.Equal(5, app.Rows<AppFeesModel>().Single().FeesVer);
        Assert.Equal(new[] { 1, 2 }, app.Rows<FeesByCarModel>().Select(c => c.VehicleType).Order());
        Assert.DoesNotContain(app.Rows<AppFeesHolydayModel>(), h => h.Holiday == "2026-01-01");
    }
}
