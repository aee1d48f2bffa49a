/*
 * Shows the rider's current trip and keeps it current. While the page is shown it listens for
 * FirebaseService pushes. Each push, refresh tap or cancel goes through LoadTrip. LoadTrip fetches
 * the trip from the server, stores it and redraws the labels. When the trip's AppStatus differs
 * from the stored one, it plays a sound and shows a notice. The push subscription lasts only from
 * OnAppearing to OnDisappearing, so a hidden page does not reload.
 */
using CabClients.AppModel;
using CabClients.AppServices;
using CabClients.AppViews;
using CabClients.Platforms.Android.Services;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.Audio;

namespace CabClients;

public partial class ServicePage : ContentPage
{
    public ServicePage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Paired with the removal in OnDisappearing; without that removal each return to the page
        // would add one more handler, and a push would reload once per handler.
        FirebaseService.GotNotification += OnGotNotification;
        LoadTrip();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        FirebaseService.GotNotification -= OnGotNotification;
    }

    /// <summary>
    /// A push about the trip arrived: read it again.
    /// </summary>
    void OnGotNotification(object sender, EventArgs e)
    {
        // Pushes can arrive off the main thread, and LoadTrip touches controls and popups, so it
        // is run on the main thread.
        MainThread.BeginInvokeOnMainThread(LoadTrip);
    }

    async void ActionBtnRefresh(object sender, EventArgs args)
    {
        try
        {
            AudioManager.Current.CreatePlayer(await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click)).Play();
            LoadTrip();
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ServicePage.ActionBtnRefresh:" + ex.Message);
        }
    }

    async void ActionBtnCancel(object sender, EventArgs args)
    {
        try
        {
            // A no answer leaves the trip untouched. The cancel reply is not inspected; the
            // LoadTrip call that follows shows whatever state the server then reports.
            if ((bool)await this.ShowPopupAsync(new ConfirmPopup("Desea Cancelar El Servicio?")))
            {
                await Gbl.Trip.HttpCancelTrip(Gbl.Trip.Model.id);
                LoadTrip();
            }
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ServicePage.ActionBtnCancel:" + ex.Message);
        }
    }

    /// <summary>
    /// Reads the current trip again from the server, stores it and shows it; a changed AppStatus
    /// gives its notice.
    /// </summary>
    private async void LoadTrip()
    {
        SpinnerPopup loadingPopup = new SpinnerPopup(string.Empty);
        try
        {
            this.ShowPopup(loadingPopup);
            // With no current trip (id 0) nothing is fetched and ShowTrip shows the empty state.
            if (Gbl.Trip.Model.id > 0)
            {
                // The stored AppStatus is read before the server's copy overwrites it. When none
                // is stored, Read gives an empty trip, so the first load of a trip can show a
                // notice.
                string before = (await Gbl.Trip.Read(Gbl.Trip.Model.id.ToString())).AppStatus;
                string resp = await Gbl.Trip.HttpGetTrip(Gbl.Trip.Model.id.ToString());
                if (JsonHelper.IsJsonResponse(resp) && JsonHelper.IsSuccessTrue(resp))
                {
                    // The model is replaced as a whole by the reply's data, not merged with the
                    // earlier one.
                    Gbl.Trip.Model = (AppTripModel)JsonHelper.GetObjectByPath(new AppTripModel(), resp, "data");
                    await Gbl.Trip.Save();
                    if (Gbl.Trip.Model.AppStatus != before)
                        await ShowNotice(Gbl.Trip.Model.AppStatus);
                }
            }
            ShowTrip(Gbl.Trip.Model);
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ServicePage.LoadTrip:" + ex.Message);
        }
        // Runs after the catch too, so the spinner closes even when loading failed.
        loadingPopup.Close();
    }

    void ShowTrip(AppTripModel trip)
    {
        // An id above zero marks a current trip; otherwise every label is blanked and cancel is
        // hidden.
        bool any = trip.id > 0;
        lblStatus.Text = any ? $"# {trip.id} {trip.Status}" : "SIN SERVICIOS";
        lblDriver.Text = any ? "👤 " + trip.DriverName : "";
        lblVehicle.Text = any ? $"🚕 {trip.VehiclePlate} {trip.VehicleBrand} {trip.VehicleModel} {trip.VehicleColor}" : "";
        lblPickup.Text = any ? "🏠 " + trip.AddressToPickup : "";
        lblDropOff.Text = any ? "📍 " + trip.AddressToDropOff : "";
        lblPrice.Text = any ? "$ " + trip.PriceTotal.ToString(Gbl.FmtPrice) : "";
        btnCancel.IsVisible = any;
    }

    /// <summary>
    /// Plays the notice's sound and shows its text and icon.
    /// </summary>
    async Task ShowNotice(string pNotice)
    {
        (string sound, string text, string icon) = pNotice switch
        {
            AppClientNotisEnum.ONPICKUP => (ButtonsSoundsEnum.AcceptService, "Su taxi va en camino.", "taxiyellow.png"),
            AppClientNotisEnum.ONFRONT => (ButtonsSoundsEnum.OnFront, "Su taxi está al frente.", "taxiyellow.png"),
            AppClientNotisEnum.CANCELED => (ButtonsSoundsEnum.CancelService, "Servicio cancelado.", "alto_riesgo.png"),
            AppClientNotisEnum.FINISH => (ButtonsSoundsEnum.NotiService, "Servicio finalizado, gracias.", "info.png"),
            _ => (ButtonsSoundsEnum.NotiService, "Estado del servicio: " + pNotice, "info.png"),
        };
        // A status not matched above gets the general sound and shows the raw status: a status X
        // gives "Estado del servicio: X".
        AudioManager.Current.CreatePlayer(await FileSystem.OpenAppPackageFileAsync(sound)).Play();
        var popup = new InfoServicePopup();
        popup.LblMsg.Text = text;
        popup.ImgIcon.Source = icon;
        this.ShowPopup(popup);
    }
}
