/*
 * Shows trips in a list and reloads it when the page appears, when the refresh button is pressed
 * and when the list view model raises OnDidAction. Each reload shows a spinner and fetches trips
 * through Gbl.Trip. It then rebuilds the view model's Trips collection from Gbl.Trip.ModelList
 * with formatted display strings and rebinds the list view on the main thread. Errors are reported
 * through Gbl.HttpLogError.
 */
using Obtevan.AppViews;
using System.IO;
using Microsoft.Maui.Storage;
using Plugin.Maui.Audio;
using CabClients.AppModel;
using CommunityToolkit.Maui.Views;
using CabClients.AppViews;


namespace CabClients;

public partial class TripsPage : ContentPage
{
    TripsListViewModel List = new TripsListViewModel();

    public TripsPage()
	{
		InitializeComponent();

        try
        {
            // Whenever the view model raises OnDidAction, the page reloads the whole list.
            List.OnDidAction += OnDidActionList;
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("TripsPage.TripsPage:" + ex.Message);
        }
    }


    #region Model

    private async void OnDidActionList(object sender, EventArgs e)
    {
        try
        {
            // LoadList is async void and returns at its first await, so its errors are logged
            // inside it rather than by this catch.
            LoadList();

            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ServicePage.OnAppearing:" + ex.Message);
        }
    }
    #endregion


    #region Events
    protected override void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            LoadList();
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ServicePage.OnAppearing:" + ex.Message);
        }
    }

    async void ActionBtnRefresh(object sender, EventArgs args)
    {
        try
        {
            IAudioManager audioManager = AudioManager.Current;
            // The click sound is opened from the app package and played before the reload begins;
            // playback is not awaited.
            Stream audioStream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
            IAudioPlayer player = audioManager.CreatePlayer(audioStream);
            player.Play();

            LoadList();

            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("ServicePage.ActionBntLeft:" + ex.Message);
        }
    }
    /// <summary>
    /// Runs as async void, so callers never wait for it; each call clears and refills the shared
    /// Trips list once its fetch is back.
    /// </summary>
    private async void LoadList()
    {

        SpinnerPopup loadingPopup = new SpinnerPopup(string.Empty);
        try
        {
            this.ShowPopup(loadingPopup);

            await Gbl.Trip.HttpGetTripsList();
            // Cleared after the fetch, right before refilling, so overlapping loads never add their
            // rows twice; a failed fetch leaves an empty ModelList.
            List.Trips.Clear();
            if (Gbl.Trip.ModelList.Count > 0)
            {
                foreach (var p in Gbl.Trip.ModelList)
                {
                    TripListViewItem item = new TripListViewItem();
                    item.Id = p.id;

                    // Uses the current culture, so 5 March at 14:07 shows as "📅 05-Mar 14:07"
                    // under an English culture.
                    item.BookingDateTime = "📅 " + p.BookingDateTime.ToString("dd-MMM HH:mm");
                    item.AddressToPickup = "🏠 " + p.AddressToPickup;
                    item.AddressToDropOff = "📍 " + p.AddressToDropOff;
                    item.PriceTotal = "$ " + p.PriceTotal.ToString(Gbl.FmtPrice);
                    // Falls back to ClientName when ContactName is null or empty, then adds the
                    // icon prefix, so a trip without a contact shows the client's name.
                    if(string.IsNullOrEmpty(p.ContactName))item.ContactName = p.ClientName; 
                    else item.ContactName = p.ContactName;                  
                    item.ContactName = "👥 " + item.ContactName;
                    if (p.IsBooking) item.Status = "RESERVA";
                    else item.Status = "INMEDIATO";

                    List.Trips.Add(item);
                }
            }
            else
            {
                // A placeholder row with only Status set, so an empty result still shows one line
                // reading SIN SERVICIOS.
                TripListViewItem item = new TripListViewItem();
                item.Status = "SIN SERVICIOS";
                List.Trips.Add(item);
            }

            // The list view's properties are set on the main thread, and any exception raised
            // there is discarded.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    listTrips.BindingContext = List;
                    listTrips.ItemsSource = List.Trips;
                }
                catch (Exception)
                {
                }
                return;
            });
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("TripsPage.LoadList:" + ex.Message);
        }
        // Placed after the catch so the spinner closes whether the fetch and rebuild succeeded or
        // failed.
        loadingPopup.Close();
    }

    private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
    {
        try
        {
            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("TripsPage.OnItemSelected:" + ex.Message);
        }

    }
    #endregion
}
