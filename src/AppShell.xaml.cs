/*
 * Checks the saved login in the background when the app shell is built, and shows the footer year.
 * A valid login loads fee settings, selects the office server, refreshes and saves the user, and
 * stores its push token; otherwise the Login page opens.
 */
namespace CabClients;

using CabClients.AppModel;
using CabClients.AppLibs;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading;
using Size = Microsoft.Maui.Graphics.Size;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AppShell : Shell
{
    Thread thChkUsr;
    public AppShell()
    {
        InitializeComponent();
        try
        {
            // The check runs on its own thread, so the constructor does not wait for the cache and
            // server calls.
            thChkUsr = new Thread(CheckLog);
            thChkUsr.Start();
            lblTradeMark.Text = $"© {DateTime.Now.Year}";
        }
        catch (Exception exc)
        {
            Gbl.FileLogError("AppShell.AppShell:" + exc.Message);
        }
    }

    async private void CheckLog()
    {
        bool showLogin = false;
        try
        {
            await MauiProgram.CacheDeleteAll();
            if (!await Gbl.User.IsLogged())
            {
                showLogin = true;
            }
            else
            {
                await Gbl.FeeParams.Read();
                MauiProgram.SetServer(Gbl.FeeParams.Model.OfficeId);
                string sRet = await Gbl.User.ReadFromServer();
                // An empty reply means the refresh worked; any text sends the user to Login.
                if (string.IsNullOrEmpty(sRet))
                {
                    // A non-numeric Save result means the save failed, so the user is read again.
                    if (!AppMod.IsNumeric(await Gbl.User.Save()))
                    {
                        await Gbl.User.Read();
                    }
                    await Gbl.User.SaveFCMToken();
                }
                else
                {
                    showLogin = true;
                }
            }
            if (showLogin)
            {
                // Navigation is UI work, so it is sent back to the main thread.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new Login());
                });
            }
        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.Message);
        }
    }
}
