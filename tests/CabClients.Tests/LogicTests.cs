/*
 * Tests app logic that reads from the API or changes local data. It covers a plain-text reply and
 * an unreachable host, a fee check when the stored version is current, and a trip list emptied by
 * a refused login. It also covers an error sent to the server log and helpers for rounding,
 * addresses, ticks and copying properties. The UrlApi test restores the address in finally, so
 * later tests in the shared collection reach the real endpoint.
 */
using CabClients.AppLibs;
using CabClients.AppModel;

namespace CabClients.Tests;

[Collection("app")]
public class LogicTests(AppFixture app)
{
    [Fact]
    public async Task ReadFromServerGivesTheRiderTheTextOfAReplyThatIsNotJson()
    {
        app.Launch();
        string api = AppConfigModel.UrlApi;
        try
        {
            // Answered by GetPwByEmail, which replies plain text.
            AppConfigModel.UrlApi = api + "User/GetPwByEmail?";
            Gbl.User.Model = new AppUserModel { Email = "nadie@correo.com", Password = "1" };
            Assert.Equal("Correo no registrado.", await Gbl.User.ReadFromServer());
            // Nothing is expected to answer on port 1 of loopback, so ReadFromServer is expected
            // to return its generic retry message and leave the model's Id at 0.
            AppConfigModel.UrlApi = "http://127.0.0.1:1/";
            Assert.Equal("Intente de nuevo o llame al callcenter.", await Gbl.User.ReadFromServer());
            Assert.Equal(0, Gbl.User.Model.Id);
        }
        finally { AppConfigModel.UrlApi = api; }
    }

    [Fact]
    public async Task FeeSyncFetchesNothingWhenTheServerIsNotNewer()
    {
        app.LaunchLoggedIn(office: 1);
        var db = new AppData.SQLiteHelper().db;
        // The local fee version is set to 5 and an extra car type row, type 9, is added. The
        // status text says no newer version exists, and the surviving row shows that no download
        // replaced the table.
        await db.ExecuteAsync("UPDATE Fees SET FeesVer = 5");
        await db.InsertOrReplaceAsync(new FeesByCarModel { VehicleType = 9, Name = "MOTO" });

        Assert.Equal("Tarifas al día, versión 5.", await Gbl.FeeParams.CheckSvrVer());
        Assert.Contains(app.Rows<FeesByCarModel>(), c => c.VehicleType == 9);
    }

    [Fact]
    public async Task TripsListIsEmptiedByARefusedReply()
    {
        app.Launch();
        // A preset entry gives the test something to lose: an empty list afterwards shows the
        // refused reply cleared stale trips.
        Gbl.Trip.ModelList = new List<AppTripModel> { new AppTripModel { id = 1 } };
        Gbl.User.Model = new AppUserModel { Email = "ana@correo.com", Password = "otra" };
        await Gbl.Trip.HttpGetTripsList();
        Assert.Empty(Gbl.Trip.ModelList);
    }

    [Fact]
    public void HttpLogErrorReachesTheServersLog()
    {
        Gbl.HttpLogError("ProfilePage.LoadUser: prueba de registro");
        // The server stores log lines with extra text in front, so the check matches the end of
        // each line and polls until it arrives.
        app.WaitFor(() => app.Office.Data(data => data["Log"].AsArray().Any(l => ((string)l).EndsWith("ProfilePage.LoadUser: prueba de registro"))));
    }

    [Fact]
    public void RoundingAddressesTicksAndPropertyCopy()
    {
        // RoundCeiling rounds up to the next multiple of the step: 1200.2 with step 50 becomes
        // 1250. However, 12.1 with step 100 is expected to give 100.
        Assert.Equal(100m, Gbl.RoundCeiling(12.1m, 100));
        Assert.Equal(1250m, Gbl.RoundCeiling(1200.2m, 50));
        Assert.Equal("CL. 72 KRA. 45 AV. 3 DIAG. 2 TRANS. 1", Gbl.FixAddressShort("CALLE 72 CARRERA 45 AVENIDA 3 DIAGONAL 2 TRANSVERSAL 1"));
        // A tick is 100 nanoseconds, so 2 seconds is 20,000,000 ticks.
        Assert.Equal(20_000_000, AppMod.SecondsToTicks(2));

        var trip = new AppTripModel { id = 5_000_000_000, OfficeId = 2 };
        var fees = new AppFeesModel { id = 7 };
        // The assertion expects fees.id to keep 7 although trip.id is set, while OfficeId comes
        // across as the short value 2.
        AppMod.CopyObjectProperties(trip, fees);
        Assert.Equal((7, (short)2), (fees.id, fees.OfficeId));
    }
}
