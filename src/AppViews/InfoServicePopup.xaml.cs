/*
 * Shows an informational popup whose XAML label and image are exposed as LblMsg and ImgIcon, so
 * callers can set them after construction. OK plays a click sound and closes with true, discarding
 * any exception.
 */
using CabClients.AppModel;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.Audio;

namespace CabClients.AppViews;

public partial class InfoServicePopup : Popup {

    public Label LblMsg { get; set; }
    public Image ImgIcon { get; set; }


    public InfoServicePopup(){

        InitializeComponent();
        LblMsg = lblMsg;
        ImgIcon = imgIcon;

    }

    private async void ActionBtnOk(object sender, EventArgs e) {

        try{

            // Sound
            var audioManager = AudioManager.Current;
            var player = audioManager.CreatePlayer(await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click));
            player.Play();           

            await Task.Run(() => { return true; });         

            Close(true);
        }
        catch (Exception) { }
    }

}
