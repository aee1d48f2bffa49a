using CabClients;
using Plugin.Maui.Audio;
using System.Windows.Input;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Views;

namespace CabClients.AppViews
{
    public class CarsTypesViewModel
    {
        public ICommand ShowAddress { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<CabClients.AppModel.CarsTypesListViewItem> CarsTypes = new System.Collections.ObjectModel.ObservableCollection<CabClients.AppModel.CarsTypesListViewItem>();
        public CarsTypesViewModel()
        {
            ShowAddress = new Command(async (object item) =>
            {
                // A null or wrong-typed parameter makes place null and the next line throws inside
                // the command.
                CabClients.AppModel.CarsTypesListViewItem place = item as CabClients.AppModel.CarsTypesListViewItem;

                TextViewPopup popup = new TextViewPopup(place.Description,place.IconUrl);
                // Shown over the application's main page rather than a specific page, so it works
                // from any list cell.
                var result = await CommunityToolkit.Maui.Views.PopupExtensions.ShowPopupAsync<TextViewPopup>(Microsoft.Maui.Controls.Application.Current.MainPage ,popup);

            });

        }
    }
}
