/*
 * Checks the rules applied to server replies and user input. These are JsonHelper reading the
 * success/data reply, AppMod's numeric test, text cleanup and JSON conversion, the string
 * encryption round trip, and Gbl's email and number checks. Each helper is called directly, with
 * no screen involved.
 */
using CabClients.AppLibs;
using CabClients.AppModel;
using CabClients.AppServices;

namespace CabClients.Tests;

[Collection("app")]
public class RulesTests
{
    [Fact]
    public async Task JsonHelperReadsTheServersReplies()
    {
        string ok = "{\"success\":\"true\",\"data\":{\"Id\":7,\"Name\":\"ANA\"}}";
        string refused = "{\"success\":\"false\",\"data\":\"Clave errada\"}";

        Assert.True(JsonHelper.IsJsonResponse(ok));
        Assert.True(JsonHelper.IsJsonResponse(refused));
        // This is valid JSON yet it is rejected, so IsJsonResponse tests the reply's shape, not
        // JSON syntax alone; null is rejected too.
        Assert.False(JsonHelper.IsJsonResponse("{\"success\": true}"));
        Assert.False(JsonHelper.IsJsonResponse(null));

        Assert.True(JsonHelper.IsSuccessTrue(ok));
        Assert.False(JsonHelper.IsSuccessTrue(refused));
        Assert.False(JsonHelper.IsSuccessTrue("not json"));
        Assert.True(await JsonHelper.GetSuccessValue(ok));

        // GetKeyValue returns the raw value under a key. A missing key and text that is not JSON
        // both give an empty string rather than an exception, so callers test for empty.
        Assert.Equal("Clave errada", await JsonHelper.GetKeyValue(refused, "data"));
        Assert.Equal("", await JsonHelper.GetKeyValue(refused, "missing"));
        Assert.Equal("", await JsonHelper.GetKeyValue("not json", "data"));

        // GetObjectByPath fills the given instance from the object under the key and returns it;
        // an absent key gives null.
        var user = (AppUserModel)JsonHelper.GetObjectByPath(new AppUserModel(), ok, "data");
        Assert.Equal(7, user.Id);
        Assert.Equal("ANA", user.Name);
        Assert.Null(JsonHelper.GetObjectByPath(new AppUserModel(), ok, "nothing"));
    }

    [Fact]
    public async Task AppModRulesOnNumbersTextAndJson()
    {
        Assert.True(AppMod.IsNumeric("42"));
        // Only whole digit strings count: a decimal point or an empty string fails.
        Assert.False(AppMod.IsNumeric("4.2"));
        Assert.False(AppMod.IsNumeric(""));

        // StringFixChars trims the ends, turns the line break into a space and collapses the runs
        // of spaces into one.
        Assert.Equal("CALLE 5 NORTE", ("  CALLE   5" + Environment.NewLine + "NORTE ").StringFixChars());

        var trip = (AppTripModel)await AppMod.JsonToClass("{\"id\":12,\"Status\":\"PENDING\"}", typeof(AppTripModel));
        Assert.Equal(12, trip.id);
        Assert.Equal("PENDING", trip.Status);
        // Bad JSON comes back as an error string that starts with the method name, not as an
        // exception, so callers must check the result's type before casting.
        Assert.StartsWith("JsonToClass: ", (string)await AppMod.JsonToClass("{bad", typeof(AppTripModel)));
        // The lowercase lat/lng fields are written out under the capitalised key Lat.
        Assert.Contains("\"Lat\":1.5", new GMapLoc { lat = 1.5, lng = 2 }.ToLatLonString());
    }

    [Fact]
    public void TokenRoundTripsUnderTheAppKey()
    {
        string plain = "ana@mail.com;secreto;" + DateTime.Now.DayOfYear;
        string token = Gbl.EncryptString(plain);

        Assert.NotEqual(plain, token);
        Assert.Equal(plain, Gbl.DecryptString(token));
        // Text that is not a token comes back unchanged instead of throwing.
        Assert.Equal("no es cifrado", Gbl.DecryptString("no es cifrado"));
    }

    [Fact]
    public void EmailAndNumberChecks()
    {
        // Spaces around the address are accepted. A missing @ or a display name in front fails.
        Assert.True(Gbl.IsValidEmail(" ana@mail.com "));
        Assert.False(Gbl.IsValidEmail("ana.mail.com"));
        Assert.False(Gbl.IsValidEmail("Ana <ana@mail.com>"));

        Assert.True(Gbl.IsNumber(3.5m));
        Assert.True(Gbl.IsNumber("12"));
        Assert.False(Gbl.IsNumber("doce"));
        // IsNumber takes any object: a decimal or a digit string passes, while words and null
        // fail.
        Assert.False(Gbl.IsNumber(null));
    }
}
