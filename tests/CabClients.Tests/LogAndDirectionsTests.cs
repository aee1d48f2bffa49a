/*
 * Checks two app services by their results. The file log test clears the log files in the app data
 * folder, writes two errors and reads the file back. The directions test asks for a route between
 * two nearby points and checks the distance, duration, endpoints and single step returned.
 */
using CabClients.AppLibs;
using CabClients.AppModel;
using Microsoft.Maui.Storage;

namespace CabClients.Tests;

[Collection("app")]
public class LogAndDirectionsTests(AppFixture app)
{
    [Fact]
    public void FileLogKeepsEveryMessageOnALineOfItsOwn()
    {
        // Matches every file in the app data folder whose name ends in Log.txt, so old logs are
        // deleted first and later checks see only this run's file.
        string[] LogFiles() => Directory.GetFiles(FileSystem.Current.AppDataDirectory, "*Log.txt");
        foreach (string old in LogFiles())
            File.Delete(old);
        Gbl.FileLogError("AppTripData.Save: un mensaje de error bastante largo");
        // The list pattern [string found] holds only when exactly one log file exists, so this
        // wait also shows that the first write created just one file.
        app.WaitFor(() => LogFiles() is [string found] && File.ReadAllText(found).Contains("largo"));
        string log = LogFiles()[0];
        Gbl.FileLogError("corto");
        app.WaitFor(() => File.ReadAllText(log).Contains("corto"));
        // Getting exactly these two entries from ReadAllLines shows that each message ends its own
        // line, and that the longer first one is neither cut nor merged with the next.
        Assert.Equal(new[] { "AppTripData.Save: un mensaje de error bastante largo", "corto" }, File.ReadAllLines(log));
    }

    [Fact]
    public async Task DirectionsComeBackForTheTwoPointsGiven()
    {
        var from = new TripStopListViewItem { StartLocation = { Lat = 10, Lng = -74, Address = "A" } };
        var to = new TripStopListViewItem { StartLocation = { Lat = 10.01, Lng = -74, Address = "B" } };

        AppDirectionsModel route = await AppMod.GetDirections(from, to);

        // A step of 0.01 degrees of latitude is about 1112 metres, which is the distance value
        // expected here.
        Assert.Equal((1112L, "1.1 km", 160L, "2 min"), (route.DistanceValue, route.DistanceText, route.DurationValue, route.DurationText));
        Assert.Equal(("A", "B"), (route.Origin.Address, route.Destination.Address));
        var step = Assert.Single(route.Steps);
        Assert.Equal((10, -74, 10.01, -74), (step.StartLocation.Lat, step.StartLocation.Lng, step.EndLocation.Lat, step.EndLocation.Lng));
    }
}
