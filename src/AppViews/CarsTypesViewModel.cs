/*
 * Holds the list of car types and a command that shows one type's description and icon in a popup
 * over the app's main page.
 */
using CabClients;
using CabClients.AppModel;
using Plugin.Maui.Audio;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Views;

namespace CabClients.AppViews
{
    public class CarsTypesViewModel
    {
        public ICommand ShowCarType { get; set; }

        public ObservableCollection<CarsTypesListViewItem> CarsTypes = new ObservableCollection<CarsTypesListViewItem>();
        public CarsTypesViewModel()
        {
            // The command parameter is expected to be the selected CarsTypesListViewItem, whose
            // Description and IconUrl feed the popup.
            ShowCarType = new Command(async (object item) =>
            {
                // A null or wrong-typed parameter makes carType null and the next line throws inside
                // the command.
                CarsTypesListViewItem carType = item as CarsTypesListViewItem;

                TextViewPopup popup = new TextViewPopup(carType.Description,carType.IconUrl);
                // The command's task completes only after the popup closes.
                var result = await Application.Current.MainPage.ShowPopupAsync(popup);

            });

        }
    }
}
