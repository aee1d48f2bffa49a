using System.Net;
using System.Net.Sockets;
using CabClients.AppData;
using CabClients.AppLogic;
using CabClients.AppModel;
using Microsoft.AspNetCore.Builder;
using Device = DeviceStandIn.Device;
using OfficeStandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CabClients.Tests;

/// <summary>
/// The office server stand-in in this process and the app started on the device stand-in.
/// </summary>
public sealed class AppFixture : IDisposable
{
    readonly WebApplication web;
    public OfficeServer Office { get; }
    public Device Device { get; }

    public AppFixture()
    {
        string folder = Path.Combine(Path.GetTempPath(), "cabclients-tests-" + Guid.NewGuid().ToString("N"));
        Office = OfficeServer.Open(Path.Combine(folder, "office"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        web = OfficeServer.Create(url, Office);
        web.StartAsync().Wait();
        Device = new Device(Path.Combine(folder, "phone"), url);
    }

    /// <summary>Starts the app anew, as a new process would, with the rider and office given stored (or none).</summary>
    public void Launch(AppUserModel stored = null, short office = 0)
    {
        var db = new SQLiteHelper().db;
        db.CreateTablesAsync<AppUserModel, AppFeesModel>().Wait();
        db.DeleteAllAsync<AppUserModel>().Wait();
        db.DeleteAllAsync<AppFeesModel>().Wait();
        if (stored != null)
        {
            db.InsertAsync(stored).Wait();
            db.InsertAsync(new AppFeesModel { id = 1, OfficeId = office }).Wait();
        }
        CommunityToolkit.Maui.Views.Popup.Open.Clear();
        Gbl.User = new AppUserLogic();
        Gbl.FeeParams = new AppFeesLogic();
        Gbl.Trip = new AppTripLogic();
        MauiProgram.SetServer(0);
        Device.Start();
        WaitFor(() => Device.Page != null);
        // With no rider stored, AppShell's start-up check pushes Login later, on its own thread.
        if (stored == null)
            WaitFor(() => Device.Page is Login);
    }

    /// <summary>Starts the app with the server's seed rider stored, on the given office.</summary>
    public void LaunchLoggedIn(short office = 1)
    {
        Launch(new AppUserModel { Id = 1, Email = "ana@correo.com", Password = "1234" }, office);
        WaitFor(() => Gbl.User.Model.Name == "ANA TORRES");
    }

    /// <summary>Runs device commands; each must find what it names.</summary>
    public void Do(params string[] commands)
    {
        foreach (string command in commands)
            Assert.Equal("", Device.Command(command));
    }

    public void WaitFor(Func<bool> condition, int ms = 10000)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!Device.Ui.Run(condition))
        {
            Assert.True(clock.ElapsedMilliseconds < ms, "timed out waiting");
            Thread.Sleep(50);
        }
    }

    public List<T> Rows<T>() where T : new() => new SQLiteHelper().db.Table<T>().ToListAsync().Result;

    public void Dispose() => web.StopAsync().Wait();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }
