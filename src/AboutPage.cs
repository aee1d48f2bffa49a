using CabClients;

namespace CabClients
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            try
            {
                // Overrides the placeholder version in the XAML; the year is taken from the device
                // clock at page creation.
                lblVersion.Text = "V.2025.02.12.1";
                lblTime.Text = "© " + DateTime.Now.Year;
            }
            catch (Exception) { }
        }
    }
}
