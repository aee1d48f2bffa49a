/*
 * Runs the login screen: radio buttons pick the server, and buttons sign in, request a password
 * reset or open registration. The sign-in and reset handlers fill the shared Gbl.User model from
 * the text fields before calling its server methods. Each shows a spinner popup, disables its
 * button and plays a click sound. A finally block then closes the popup, re-enables the button and
 * shows the result.
 */
using CabClients.AppLibs;
using CabClients.AppModel;
using CabClients.AppViews;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.Audio;

namespace CabClients;

public partial class Login : ContentPage
{
    public Login()
    {
        InitializeComponent();
    }

    private void OnOfficeRadioButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        try
        {
            RadioButton rb = (RadioButton)sender;
            if (rb != null && rb.Value != null)
            {
                // The radio button's Value must parse as a short; a parse failure is caught and
                // logged below, and negative indexes are ignored.
                short idx = short.Parse(rb.Value.ToString());
                if(idx >= 0)
                    MauiProgram.SetServer(idx);
            }
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("Login.OnOfficeRadioButtonCheckedChanged:" + ex.Message);
        }
    }
    /// <summary>
    /// Ingresar a la APP
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private async void SignInClicked(object sender, EventArgs args)
    {
        var loadingPopup = new SpinnerPopup(string.Empty);
        string strLb = "";
        try
        {
            this.ShowPopup(loadingPopup);
            btnStart.IsEnabled = false;

            var player = AudioManager.Current;
            var stream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
            player.CreatePlayer(stream).Play();            

            Gbl.User.Model.Email = txtEmail.Text.Trim();
            Gbl.User.Model.Password = txtPw.Text.Trim();
            // An empty or null response means the login succeeded; any other text is an error
            // shown to the user.
            string strRsp = await Gbl.User.ReadFromServer();// Login 
            if (string.IsNullOrEmpty(strRsp))
            {
                // Save reports success by returning numeric text; only then are the fee parameters
                // stored.
                strLb = await Gbl.User.Save();
                await Gbl.User.SaveFCMToken();
                if (AppMod.IsNumeric(strLb))// Ok save.
                {
                    // The fee parameters take their office from AppConfigModel.Index rather than
                    // from the radio button.
                    Gbl.FeeParams.Model.OfficeId = AppConfigModel.Index;
                    strLb = await Gbl.FeeParams.Save();
                    // This overwrites the Save result, so the later alert shows the server-version
                    // check's text.
                    strLb = await Gbl.FeeParams.CheckSvrVer();
                }
            }
            else
                await DisplayAlert("Obtevan", strRsp, "OK");
        }
        catch (Exception ex) 
        {
            Gbl.FileLogError("Login.SignInClicked:" + ex.Message);    
        }
        finally
        {            
            loadingPopup.Close(null);
            btnStart.IsEnabled = true;
            // Navigation depends only on the user Id being positive, not on this call's response,
            // so it still runs if an exception was logged after the Id was set.
            if (Gbl.User.Model.Id > 0)
            {
                await DisplayAlert("Obtevan", strLb, "OK");
                await Shell.Current.GoToAsync($"//{nameof(MainPage)}");
            }
        }
    }
    /// <summary>
    /// Recuperar pass
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private async void ForgetClicked(object sender, EventArgs args)
    {
        string strMsg = "";
        var loadingPopup = new SpinnerPopup(string.Empty);
        try
        {
            this.ShowPopup(loadingPopup);
            btnForget.IsEnabled = false;

            var player = AudioManager.Current;
            var stream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
            player.CreatePlayer(stream).Play();

            Gbl.User.Model.Email = txtEmail.Text.Trim();
            // The reset request is sent with a fixed password value rather than user input.
            Gbl.User.Model.Password = "123581321";
            if (Gbl.IsValidEmail(Gbl.User.Model.Email))
            {
                string strRsp = await Gbl.User.ResetPwFromServer();// Login
                if (string.IsNullOrEmpty(strRsp))
                    strMsg = "Intente de nuevo o llame al callcenter.";
                else
                {
                    // The check is a case-sensitive substring match, so any reply containing "OK"
                    // counts as success.
                    if (strRsp.Contains("OK"))
                        strMsg = "De 1 a 5 minutos recibira su clave por este mismo correo.";
                    else
                        strMsg = "Intente de nuevo o llame al callcenter.";
                }
            }
            else
                strMsg = "Debe escribir una dirección de correo valida.";
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("Login.ForgetClicked:" + ex.Message);
        }
        finally
        {
            loadingPopup.Close(null);
            btnForget.IsEnabled = true;
            // If an exception was logged, strMsg is still empty and the alert shows no text.
            await DisplayAlert("Obtevan", strMsg, "OK");
        }
    }
    /// <summary>
    /// Registrar un cliente nuevo
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private async void RegisterClicked(object sender, EventArgs args)
    {
        // Pushes the registration page onto the navigation stack, so the user can go back to this
        // page.
        try { await Navigation.PushAsync(new Logup()); }
        catch (Exception ex)
        {
            Gbl.FileLogError("Login.RegisterClicked:" + ex.Message);
        }
    }
}
