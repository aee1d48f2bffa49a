/*
 * Provides the commands bound to trip list items, plus the observable Trips collection. ShowTrip
 * plays a click sound and then shows the item's details in a TextViewPopup. CancelTrip asks for
 * confirmation, cancels through Gbl.Trip.HttpCancelTrip and then raises OnDidAction. Both commands
 * expect a TripListViewItem as their parameter. Each swallows every exception, so a failure at any
 * step silently ends that command.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CabClients.AppModel;
using CabClients.AppViews;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.Audio;

namespace Obtevan.AppViews
{
    public class TripsListViewModel
    {
        public event EventHandler OnDidAction;
        public ICommand ShowTrip { get; set; }
        public ICommand CancelTrip { get; set; }

        public ObservableCollection<TripListViewItem> Trips = new ObservableCollection<TripListViewItem>();

        void DidAction(EventArgs e)
        {
            // The event is raised with a null sender.
            OnDidAction?.Invoke(null, e);
        }

        public TripsListViewModel()
        {
            ShowTrip = new Command(async (e) =>
            {
                try
                {
                    // The sound comes first, so if opening or playing the asset throws, the
                    // details popup is never shown either.
                    var audioManager = AudioManager.Current;
                    var stream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
                    var player = audioManager.CreatePlayer(stream);
                    player.Play();

                    var trip = (TripListViewItem)e;
                    // The text starts with a "#" line, then the id and total price together on one
                    // line. Status, booking time, pickup address, drop-off address and contact
                    // name follow, each on its own line.
                    string text = $"# {System.Environment.NewLine}" +
                            $"{trip.Id} " +
                            $"{trip.PriceTotal}{System.Environment.NewLine}" +
                            $"{trip.Status}{System.Environment.NewLine}" +
                            $"{trip.BookingDateTime}{System.Environment.NewLine}" +
                            $"{trip.AddressToPickup}{System.Environment.NewLine}" +
                            $"{trip.AddressToDropOff}{System.Environment.NewLine}" +
                            $"{trip.ContactName}{System.Environment.NewLine}" +
                            $"";

                    var result = await Application.Current.MainPage.ShowPopupAsync(new TextViewPopup(text));
                }
                catch (Exception) { }
            });

            CancelTrip = new Command(async (e) =>
            {
                try
                {
                    var trip = (TripListViewItem)e;
                    var confirm = new ConfirmPopup("Desea Cancelar El Servicio?");
                    var result = await Application.Current.MainPage.ShowPopupAsync(confirm);
                    // Only a popup result of true goes on to cancel the trip.
                    if ((bool)result)
                    {
                        await Gbl.Trip.HttpCancelTrip(trip.Id);
                        // This is reached only if HttpCancelTrip completed without throwing; a
                        // failed cancel raises no event.
                        DidAction(EventArgs.Empty); // Notify page
                    }
                }
                catch (Exception) { }
            });
        }
       
    }

}
