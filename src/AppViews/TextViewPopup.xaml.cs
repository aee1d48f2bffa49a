/*
 * A popup that shows a text and an optional icon loaded from a URL, and closes with true when OK
 * is tapped, after a click sound.
 */
using CabClients.AppModel;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.Audio;

namespace CabClients.AppViews;

public partial class TextViewPopup : Popup
{
    /// <summary>
    /// Shows a text, and the icon at pIconUrl when one is given, with an OK button.
    /// </summary>
    public TextViewPopup(string pText, string pIconUrl = "")
    {
        InitializeComponent();
        try
        {
            lblText.Text = pText;
            if (!string.IsNullOrEmpty(pIconUrl))
            {
                // new Uri throws on a malformed address; the catch logs it, and the text set just
                // above still shows.
                imgIcon.Source = ImageSource.FromUri(new Uri(pIconUrl));
                imgIcon.IsVisible = true;
            }
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("TextViewPopup.TextViewPopup:" + ex.Message);
        }
    }

    private async void ActionBtnOk(object sender, EventArgs e)
    {
        try
        {
            // Close(true) runs only after the sound starts, so if the sound file cannot be opened
            // the error is logged and the popup stays open.
            var player = AudioManager.Current.CreatePlayer(await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click));
            player.Play();
            Close(true);
        }
        catch (Exception ex)
        {
            Gbl.HttpLogError("TextViewPopup.ActionBtnOk:" + ex.Message);
        }
    }
}
