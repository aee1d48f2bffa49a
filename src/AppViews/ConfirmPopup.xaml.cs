/*
 * Shows a message in a popup and returns a boolean result through Close: false for Cancel, true
 * for OK, each after a click sound from an app package file. Failures in the constructor or the
 * handlers are logged through Gbl.HttpLogError instead of being thrown.
 */
using CabClients.AppModel;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.Audio;

namespace CabClients.AppViews;

public partial class ConfirmPopup : Popup {

    public ConfirmPopup(string pMessage) {

        InitializeComponent();


        try {

            // The label exists only after InitializeComponent, so the text is set after that call.
            lblMessage.Text = pMessage;

        }
        catch (Exception ex) {

            Gbl.HttpLogError("ConfirmPopup.ConfirmPopup:" + ex.Message);
        }

    }

    private async void ActionBtnCancel(object sender, EventArgs e) {

        try {

            // Sound
            var audioManager = AudioManager.Current;
            var player = audioManager.CreatePlayer(await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click));
            player.Play();

            // If opening or playing the sound throws, the catch runs and this Close is skipped.
            Close(false);

        }
        catch (Exception ex) {

            Gbl.HttpLogError("ConfirmPopup.ActionBtnCancel:" + ex.Message);
        }
    }

    private async void ActionBtnOk(object sender, EventArgs e) {

        try {


            // Sound
            var audioManager = AudioManager.Current;
            var player = audioManager.CreatePlayer(await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click));
            player.Play();          


            Close(true);

        }
        catch (Exception ex) {

            Gbl.HttpLogError("ConfirmPopup.ActionBtnOk:" + ex.Message);
        }
    }
}
