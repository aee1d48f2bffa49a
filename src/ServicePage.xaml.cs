namespace CabClients;

public partial class ServicePage : ContentPage
{
    public ServicePage()
    {
        InitializeComponent();
    }
}
