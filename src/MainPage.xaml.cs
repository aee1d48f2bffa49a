/*
 * Home page where the rider books a taxi. Each time it appears it takes the GPS position as the
 * pickup, pins it on the map and lists the car types from the locally stored fee tables. The rider
 * picks a car type and types a destination. AskClicked then builds a new trip in Gbl.Trip, sends
 * it to the server and stores it with the id the server returns. On success it moves to
 * ServicePage, which carries on from that stored trip.
 */
using CabClients.AppLibs;
using CabClients.AppModel;
using CabClients.AppServices;
using CabClients.AppViews;
using CommunityToolkit.Maui.Views;
using MauiMaps;
using Plugin.Maui.Audio;

namespace CabClients;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Backs the car list; refilled in place on each appearance rather than replaced.
    /// </summary>
    CarsTypesViewModel Cars = new CarsTypesViewModel();
    /// <summary>
    /// Null until the rider picks a row; AskClicked refuses to send a trip without it.
    /// </summary>
    CarsTypesListViewItem carSelected;
    /// <summary>
    /// The last GPS reading with its address parts; AskClicked copies its coordinates, locality and
    /// admin area into the trip.
    /// </summary>
    AppLatLonAddModel location = new AppLatLonAddModel();

    public MainPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Reads the pickup from the GPS and the car types stored by the fee sync.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            location = await AppMod.GetLocation();
            txtPickup.Text = location.Address;
            mapPickup.Pins.Clear();
            mapPickup.Pins.Add(new CustomPin
            {
                Label = "Recoger",
                Address = location.Address,
                Location = new Location(location.Lat, location.Lng),
                ImageSource = ImageSource.FromFile("pin_pickup.png"),
            });

            // Cleared first because OnAppearing runs every time the page comes back; without it
            // each return would list the car types again.
            Cars.CarsTypes.Clear();
            foreach (FeesByCarModel car in await Gbl.FeeParams.ReadByCar())
                Cars.CarsTypes.Add(new CarsTypesListViewItem
                {
                    VehicleType = car.VehicleType,
                    IconUrl = car.ImageUrl,
                    Name = car.Name,
                    Description = car.Description,
                });
            listCars.BindingContext = Cars;
            listCars.ItemsSource = Cars.CarsTypes;
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("MainPage.OnAppearing:" + ex.Message);
        }
    }

    private void OnCarSelected(object sender, SelectedItemChangedEventArgs args)
    {
        carSelected = args.SelectedItem as CarsTypesListViewItem;
    }

    /// <summary>
    /// Asks the office for a taxi from the pickup to the destination, with the car type chosen.
    /// </summary>
    private async void AskClicked(object sender, EventArgs args)
    {
        if (string.IsNullOrWhiteSpace(txtDropOff.Text) || carSelected == null)
        {
            await DisplayAlert("Obtevan", "Escriba el destino y elija el tipo de vehículo.", "OK");
            return;
        }
        string msg = "";
        var loadingPopup = new SpinnerPopup(string.Empty);
        try
        {
            // The spinner and the disabled button keep a second tap from sending a second trip
            // while the request is out; the finally block undoes both on every path.
            this.ShowPopup(loadingPopup);
            btnAsk.IsEnabled = false;
            AudioManager.Current.CreatePlayer(await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click)).Play();

            // Replaces whatever trip Gbl.Trip held; ServicePage later reads this model's id to
            // follow the trip.
            Gbl.Trip.Model = new AppTripModel
            {
                ClientId = Gbl.User.Model.Id,
                ClientName = Gbl.User.Model.Name,
                OfficeId = Gbl.FeeParams.Model.OfficeId,
                AddressToPickup = (txtPickup.Text ?? "").StringFixChars(),
                AddressPickLocality = location.Locality,
                AddressPickAdminArea = location.AdminArea,
                GPSBegin = new GMapLoc { lat = location.Lat, lng = location.Lng }.ToLatLonString(),
                AddressToDropOff = txtDropOff.Text.StringFixChars(),
                VehicleTypeId = carSelected.VehicleType,
                VehicleTypeName = carSelected.Name,
                EditSource = TripSourceEnum.APP,
                Status = TripStatusEnum.PENDING,
                BookingDateTime = DateTime.Now,
            };
            string resp = await Gbl.Trip.HttpAskTrip();
            if (JsonHelper.IsJsonResponse(resp) && JsonHelper.IsSuccessTrue(resp))
            {
                // A successful reply's data holds the new trip id. If it is not a number,
                // long.Parse throws, the catch sets the retry message and the trip is not stored.
                Gbl.Trip.Model.id = long.Parse(await JsonHelper.GetKeyValue(resp, "data"));
                await Gbl.Trip.Save();
            }
            else
            {
                // A JSON refusal shows its data text; a reply that is not JSON is shown as it
                // came.
                msg = JsonHelper.IsJsonResponse(resp) ? await JsonHelper.GetKeyValue(resp, "data") : resp;
                if (string.IsNullOrEmpty(msg))
                    msg = "Intente de nuevo o llame al callcenter.";
            }
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("MainPage.AskClicked:" + ex.Message);
            msg = "Intente de nuevo o llame al callcenter.";
        }
        finally
        {
            loadingPopup.Close();
            btnAsk.IsEnabled = true;
        }
        // An empty msg means the trip was accepted and stored, the only case that navigates to
        // ServicePage.
        if (string.IsNullOrEmpty(msg))
            await Shell.Current.GoToAsync($"//{nameof(ServicePage)}");
        else
            await DisplayAlert("Obtevan", msg, "OK");
    }
}
