/*
 * Shows the signed-in passenger's profile from the shared Gbl.User.Model, lets the user switch the
 * entries between locked and editable, saves edits to the server, and captures and uploads a
 * profile photo. OnAppearing calls LoadUser each time the page is shown, which refills the entries
 * from the global model and locks them. EnableSave flips that lock, and SaveData only acts while
 * the entries are unlocked. TakePhoto resizes a camera capture, hands it to UploadPhoto and then
 * calls LoadUser so the photo is fetched again.
 */
using CabClients.AppLibs;
using CabClients.AppModel;
using CabClients.AppViews;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.Audio;
using Application = Microsoft.Maui.Controls.Application;

namespace CabClients;

public partial class ProfilePage : ContentPage
{
    /// <summary>
    /// Built once when the page is constructed, from the user id at that moment; for id 42 it is
    /// the passenger photo base URL followed by "42.jpg".
    /// </summary>
    string imgUrl = $"{AppConfigModel.UrlPhotosPassengers}{Gbl.User.Model.Id}.jpg";
    public ProfilePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs every time the page becomes visible, so coming back to it replaces any unsaved edits
    /// with the model values and locks the entries again.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            LoadUser();
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ProfilePage.LoadUser:" + ex.Message);
        }
    }
    /// <summary>
    /// Declared async void so OnAppearing and TakePhoto can call it without awaiting; its own catch
    /// logs failures, so they do not reach those callers.
    /// </summary>
    public async void LoadUser()
    {
        try
        {
            // Caching is off so that after an upload the same URL is downloaded again instead of
            // showing the earlier photo.
            ImgUserFace.Source = new UriImageSource
            {
                Uri = new Uri(imgUrl),
                CachingEnabled = false
            };

            txtNumber.Text = $"Client # {Gbl.User.Model.Id}";
            lblCC.Text = Gbl.User.Model.IDType + ":";
            // A null document number is shown as empty text rather than null.
            txtCC.Text = Gbl.User.Model.IDNumber ?? "";
            txtFirstName.Text = Gbl.User.Model.FirstName;
            txtLastName.Text = Gbl.User.Model.LastName;
            txtAddress.Text = Gbl.User.Model.Address1;
            txtPhone.Text = Gbl.User.Model.Phone1;
            txtEmail.Text = Gbl.User.Model.Email;

            // Entries start locked; EnableSave and SaveData treat txtCC.IsReadOnly as the flag for
            // the whole group.
            txtCC.IsReadOnly = true;
            txtFirstName.IsReadOnly = true;
            txtLastName.IsReadOnly = true;
            txtAddress.IsReadOnly = true;
            txtPhone.IsReadOnly = true;
            txtEmail.IsReadOnly = true;

            await Task.Run(() => { return true; });

        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ProfilePage.LoadUser:" + ex.Message);
        }
    }
    /// <summary>
    /// Plays a click sound from the app package, then flips all six entries together, which keeps
    /// txtCC's state valid as the edit-mode flag.
    /// </summary>
    public async void EnableSave(object sender, EventArgs e)
    {
        try
        {
            //Play Sound button click
            IAudioManager audioManager = AudioManager.Current;
            var audioStream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
            var player = audioManager.CreatePlayer(audioStream);
            player.Play();

            if (txtCC.IsReadOnly)
            {
                txtCC.IsReadOnly = false;
                txtFirstName.IsReadOnly = false;
                txtLastName.IsReadOnly = false;
                txtAddress.IsReadOnly = false;
                txtPhone.IsReadOnly = false;
                txtEmail.IsReadOnly = false;
            }
            else
            {
                txtCC.IsReadOnly = true;
                txtFirstName.IsReadOnly = true;
                txtLastName.IsReadOnly = true;
                txtAddress.IsReadOnly = true;
                txtPhone.IsReadOnly = true;
                txtEmail.IsReadOnly = true;
                this.txtCC.Focus();
            }

            await Task.Run(() => { return true; });
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ProfilePage.TakePhoto:" + ex.Message);
        }
    }
    /// <summary>
    /// Selects the entry's whole text when it gains focus, so typing replaces the current value.
    /// </summary>
    private void OnEntryFocused(object sender, FocusEventArgs e)
    {
        try
        {
            var entry = sender as Microsoft.Maui.Controls.Entry;
            if (entry != null)
            {
                entry.CursorPosition = 0;
                entry.SelectionLength = entry.Text.Length;
            }
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ProfilePage.TakePhoto:" + ex.Message);
        }
    }   
    /// <summary>
    /// The spinner is shown first and the finally block closes it and re-enables the save button on
    /// every exit path, including a declined confirmation or an exception.
    /// </summary>
    public async void SaveData(object sender, EventArgs e)
    {
        SpinnerPopup loadingPopup = new SpinnerPopup(string.Empty);
        try
        {
            this.ShowPopup(loadingPopup);

            // Nothing is saved unless the entries were unlocked through EnableSave.
            if (!txtCC.IsReadOnly)
            {
                ConfirmPopup p = new ConfirmPopup("Actualizar Datos?");
                if ((bool)await this.ShowPopupAsync(p))
                {
                    btnSave.IsEnabled = false;
                    AppUserModel edited = new AppUserModel();
                    // Values are trimmed and uppercased, except the email, which is lowercased; "
                    // juan " becomes "JUAN".
                    edited.IDNumber = txtCC.Text.Trim().ToUpper();
                    edited.FirstName = txtFirstName.Text.Trim().ToUpper();
                    edited.LastName = txtLastName.Text.Trim().ToUpper();
                    edited.Address1 = txtAddress.Text.Trim().ToUpper();
                    edited.Phone1 = txtPhone.Text.Trim().ToUpper();
                    edited.Email = txtEmail.Text.Trim().ToLower();

                    // The shared model is updated before the server call, so the in-memory user
                    // keeps these values even when the save does not succeed.
                    Gbl.User.Model.IDNumber = edited.IDNumber.StringFixChars();
                    Gbl.User.Model.FirstName = edited.FirstName.StringFixChars();
                    Gbl.User.Model.LastName = edited.LastName.StringFixChars();
                    Gbl.User.Model.Address1 = edited.Address1.StringFixChars();
                    Gbl.User.Model.Phone1 = edited.Phone1.StringFixChars();
                    Gbl.User.Model.Email = edited.Email.Trim().ToLower().Replace(" ", "");

                    string result = await Gbl.User.SaveToServer();
                    // A numeric reply counts as success: the user sees that number and the app
                    // quits; any other reply is shown as the message and the page stays open.
                    if (Microsoft.VisualBasic.Information.IsNumeric(result))
                    {
                        result = "Usuario actualizado # " + result + ". Vuelva a abrir la aplicación";
                        await DisplayAlert("Obtevan", result, "OK");
                        Application.Current!.Quit();
                        return;
                    }
                    await DisplayAlert("Obtevan", result, "OK");
                }
            }
            return;
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ProfilePage.SaveData:" + ex.Message);
            return;
        }
        finally
        {
            loadingPopup.Close();
            btnSave.IsEnabled = true;
        }
    }
    /// <summary>
    /// Runs only when camera capture is supported; a cancelled capture gives null and nothing is
    /// uploaded, while the finally block reloads the page in every case.
    /// </summary>
    public async void TakePhoto(object sender, EventArgs e)
    {
        try
        {
            if (MediaPicker.Default.IsCaptureSupported)
            {
                FileResult photo = await MediaPicker.Default.CapturePhotoAsync();
                if (photo != null)
                {
                    string localFilePath = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
                    using (Stream sourceStream = await photo.OpenReadAsync())
                    {
                        // The capture is passed to Gbl.ResizeImage with 720 before upload, and
                        // both streams are disposed once the upload finishes.
                        using (Stream destStream = await Gbl.ResizeImage(sourceStream, 720))
                        {
                            await UploadPhoto(destStream);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ProfilePage.TakePhoto:" + ex.Message);
        }
        finally
        {
            LoadUser();
        }
    }  
    /// <summary>
    /// Posts a multipart form with the token as text field "Token" and the image bytes as "pFile",
    /// named with the user id plus ".jpg", the same name imgUrl reads from. Exceptions are logged
    /// here and not rethrown, so TakePhoto still reloads afterwards.
    /// </summary>
    public async Task UploadPhoto(Stream fs)
    {
        try
        {
            string Token = await Gbl.GetCurToken();

            var url = AppConfigModel.UrlApi + "User/UploadPhoto";
            var stringContent = new StringContent(Token);

            using (var httpClient = new HttpClient())
            {
                using (var form = new MultipartFormDataContent())
                {
                    var fileContent = new StreamContent(fs);
                    fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

                    form.Add(stringContent, "Token");
                    form.Add(fileContent, "pFile", $"{Gbl.User.Model.Id}.jpg");

                    HttpResponseMessage response = await httpClient.PostAsync(url, form);
                    var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }

        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ProfilePage.UploadPhoto:" + ex.Message);
        }
    }
    
}
