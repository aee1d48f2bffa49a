/*
 * Popup showing a spinner; null or empty pText keeps the markup's label text.
 */
using CommunityToolkit.Maui.Views;

namespace CabClients.AppViews;

public partial class SpinnerPopup : Popup
{
    public SpinnerPopup(string pText)
    {
        InitializeComponent();
        if(!string.IsNullOrEmpty(pText))
        {
            lblText.Text = pText;
        }
    }
}
