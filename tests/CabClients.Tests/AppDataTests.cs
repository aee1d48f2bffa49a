/*
 * Tests the app's local SQLite data classes and SQLiteHelper's upkeep on a freshly launched app
 * with nobody logged in. Each test saves through a data class, then reads the rows back through
 * the fixture's Rows or the raw connection, so the asserts check what actually landed in the
 * tables rather than only what the class returns. Every test shares one fixture and one database
 * with the flow tests, so a test that depends on a table being empty clears it first.
 */
using CabClients.AppData;
using CabClients.AppModel;

namespace CabClients.Tests;

/// <summary>
/// The "app" collection shares the one AppFixture with AppFlowTests, so these tests run one after
/// another against the same database.
/// </summary>
[Collection("app")]
public class AppDataTests
{
    readonly AppFixture app;
    readonly SQLite.SQLiteAsyncConnection db = new SQLiteHelper().db;

    /// <summary>Each test starts from the tables that the app creates when it starts (Trips last), with nobody logged in.</summary>
    public AppDataTests(AppFixture app)
    {
        this.app = app;
        app.Launch();
        // Launch only waits for a page to appear, while the tables are created after that; until
        // Trips has columns, a test could hit a missing table.
        app.WaitFor(() => app.Device.Page is Login && db.GetTableInfoAsync("Trips").Result.Count > 0);
    }

    /// <summary>Waits for the condition; a poll that lands while the upkeep has a table dropped counts as not yet.</summary>
    void WaitThroughUpkeep(Func<bool> condition) => app.WaitFor(() =>
    {
        // The synchronous .Result wraps the SQLite error in an AggregateException; any other
        // failure still propagates and fails the test.
        try { return condition(); }
        catch (AggregateException e) when (e.InnerException.Message.StartsWith("no such table")) { return false; }
    });

    [Fact]
    public async Task UsersAndFeesKeepOneRow()
    {
        var users = new AppUserData();
        // A rider with Id 0 is refused with an empty string.
        Assert.Equal("", await users.Save(new AppUserModel { Id = 0 }));
        await users.Save(new AppUserModel { Id = 5, Name = "A" });
        await users.Save(new AppUserModel { Id = 6, Name = "B" });
        await users.Save(new AppUserModel { Id = 6, Name = "C" });
        // After saving Ids 5, 6 and 6 again, only (6, "C") is left: a save replaces the stored
        // rider instead of adding a row, and saving the same Id overwrites its fields.
        Assert.Equal((6, "C"), (app.Rows<AppUserModel>().Single().Id, app.Rows<AppUserModel>().Single().Name));

        var fees = new AppFeesData();
        await fees.Save(new AppFeesModel { id = 3, FeeBankX100 = 100 });
        await fees.Save(new AppFeesModel { id = 4, FeeCompanyX100 = 1250, FeeDiscountX100 = 50, FeeOthersX100 = 1, FeeBankX100 = 290 });
        AppFeesModel read = await fees.Read();
        Assert.Equal(4, app.Rows<AppFeesModel>().Single().id);
        // The table holds hundredths, and Read divides by 100: 1250 becomes 12.5, 50 becomes 0.5,
        // 1 becomes 0.01, and 290 becomes 2.9.
        Assert.Equal((12.5m, 0.5m, 0.01m, 2.9m), (read.FeeCompanyX100, read.FeeDiscountX100, read.FeeOthersX100, read.FeeBankX100));
    }

    [Fact]
    public async Task CarTypesAndHolidaysUpsertByKeyAndDeleteAllButTheKeptList()
    {
        var fees = new AppFeesData();
        await db.DeleteAllAsync<FeesByCarModel>();
        await db.DeleteAllAsync<AppFeesHolydayModel>();
        foreach (int type in new[] { 1, 2, 3 })
            await fees.SaveByCar(new FeesByCarModel { VehicleType = type, Name = "T" + type });
        await fees.SaveByCar(new FeesByCarModel { VehicleType = 2, Name = "VAN" });
        // VehicleType 0 is refused with an empty string, so three car types remain.
        Assert.Equal("", await fees.SaveByCar(new FeesByCarModel { VehicleType = 0 }));
        await fees.SaveHolyday(new AppFeesHolydayModel { Holiday = "2026-12-25", Note = "N" });
        await fees.SaveHolyday(new AppFeesHolydayModel { Holiday = "2026-12-25", Note = "Navidad" });
        await fees.SaveHolyday(new AppFeesHolydayModel { Holiday = "2026-01-01" });

        // An empty kept-list deletes nothing, leaving 3 car types and 2 holidays.
        await fees.DeleteByCar("");
        await fees.DeleteHolyday("");
        Assert.Equal(3, (await fees.ReadByCar()).Count);
        Assert.Equal(2, (await fees.ReadHolydays()).Count);

        // Only types 1 and 2 are kept, and type 2 still has the name "VAN" from its second save.
        // Holidays are listed as quoted literals.
        await fees.DeleteByCar("1,2");
        await fees.DeleteHolyday("'2026-12-25'");
        Assert.Equal(new[] { "T1", "VAN" }, (await fees.ReadByCar()).OrderBy(c => c.VehicleType).Select(c => c.Name));
        Assert.Equal("Navidad", (await fees.ReadHolydays()).Single().Note);
    }

    [Fact]
    public async Task TripsAreFoundByIdOrDriverIdAndKeepTheirRow()
    {
        var trips = new AppTripData();
        var driverTrip = new AppTripModel { idInDriver = "D-77", Status = "PENDING" };
        await trips.Save(driverTrip);
        long autoid = driverTrip.autoid;
        // A new model with the same idInDriver updates the existing row, so the row keeps the
        // autoid it got on the first save.
        await trips.Save(new AppTripModel { idInDriver = "D-77", Status = "ONROUTE" });
        await trips.Save(new AppTripModel { id = 880, Status = "FINISH" });

        AppTripModel found = await trips.Read("D-77");
        Assert.Equal((autoid, "ONROUTE"), (found.autoid, found.Status));
        Assert.Single(app.Rows<AppTripModel>(), t => t.idInDriver == "D-77");
        Assert.Equal("FINISH", (await trips.Read("880")).Status);
        // A trip that is not found comes back as an empty model with autoid 0, not as null.
        Assert.Equal(0, (await trips.Read("no-such")).autoid);
    }

    [Fact]
    public async Task MessagesSaveAndReadOneAndAll()
    {
        var messages = new AppMessageData();
        await db.DeleteAllAsync<AppMessageModel>();
        await messages.Save(new AppMessageModel { id = 2, Message = "hola" });
        await messages.Save(new AppMessageModel { id = 1, Message = "uno" });
        await messages.Save(new AppMessageModel { id = 2, Message = "chao" });

        Assert.Equal("chao", (await messages.Read(2)).Message);
        // The messages were inserted as 2 and then 1, but the full read returns them in id order.
        Assert.Equal(new long[] { 1, 2 }, (await messages.Read()).Select(m => m.id));
        // A message that is not found comes back as an empty model with id 0.
        Assert.Equal(0, (await messages.Read(9)).id);
    }

    [Fact]
    public async Task DatabaseUpkeepKeepsTheRiderAndUnsentTrips()
    {
        await db.DeleteAllAsync<AppUserModel>();
        await db.InsertAsync(new AppUserModel { Id = 1, Name = "ANA" });
        await db.InsertAsync(new AppTripModel { id = 990, Sync = false });
        await db.InsertOrReplaceAsync(new AppMessageModel { id = 7 });

        new SQLiteHelper().CleanDBData();
        // A kept row looks the same before and after the upkeep, so there is nothing to poll for;
        // the fixed delay gives the unawaited upkeep time to finish.
        await Task.Delay(500);
        Assert.Contains(app.Rows<AppTripModel>(), t => t.id == 990);

        // Once every trip is marked as synced, the next cleanup empties Trips and Messages.
        await db.ExecuteAsync("UPDATE Trips SET Sync = 1");
        new SQLiteHelper().CleanDBData();
        WaitThroughUpkeep(() => app.Rows<AppTripModel>().Count == 0 && app.Rows<AppMessageModel>().Count == 0);

        await db.InsertAsync(new AppTripModel { id = 991, Sync = false });
        // A recreate drops even the unsynced trip 991, but keeps the stored rider.
        new SQLiteHelper().RecreateDBData();
        WaitThroughUpkeep(() => app.Rows<AppTripModel>().Count == 0);
        Assert.Equal("ANA", app.Rows<AppUserModel>().Single().Name);
    }
}
