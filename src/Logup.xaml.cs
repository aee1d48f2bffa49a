/*
 * Code-behind for a sign-up page: a radio button picks the server via MauiProgram.SetServer, and
 * the register button builds an AppUserModel from the text fields, stores it in Gbl.User and sends
 * it with SaveToServer. A numeric reply opens the Login page.
 */
using CabClients.AppLibs;
using CabClients.AppModel;
using CommunityToolkit.Maui.Views;

namespace CabClients;

public partial class Logup : ContentPage
{
	public Logup()
	{
		InitializeComponent();
	}

	private void OnOfficeRadioButtonCheckedChanged(object? sender, CheckedChangedEventArgs e)
	{
		try
		{
			RadioButton? selectedRadioButton = (RadioButton?)sender;
			if (selectedRadioButton != null && selectedRadioButton.Value != null)
			{
				// short.Parse throws on a non-numeric Value; the catch logs it and the server
				// stays unchanged.
				short serverID = short.Parse(selectedRadioButton.Value.ToString());

				if (serverID >= 0)
				{
					MauiProgram.SetServer(serverID);
				}
			}
		}
		catch (Exception ex)
		{
			Gbl.FileLogError("Logup.OnOfficeRadioButtonCheckedChanged:" + ex.Message);
		}
	}

	private async void RegisterClicked(object sender, EventArgs args)
	{
		string resp = "";
		bool registered = false;
		var loadingPopup = new AppViews.SpinnerPopup(string.Empty);

		try
		{
			this.ShowPopup(loadingPopup);

			btnRegister.IsEnabled = false;
			// The phone text fills both IDNumber and Phone1; names and address are upper-cased,
			// email lower-cased.
			var usrmod = new AppUserModel
			{
				IDNumber = txtPhone.Text.Trim(),
				Phone1 = txtPhone.Text.Trim(),
				FirstName = txtFirstName.Text.Trim().ToUpper(),
				LastName = txtLastName.Text.Trim().ToUpper(),
				Email = txtEmail.Text.Trim().ToLower(),
				Address1 = txtAddress.Text.Trim().ToUpper(),				
			};
			usrmod.FirstName = AppMod.StringFixChars(usrmod.FirstName);
			usrmod.LastName = AppMod.StringFixChars(usrmod.LastName);
			usrmod.Address1 = AppMod.StringFixChars(usrmod.Address1);
			usrmod.Phone1 = AppMod.StringFixChars(usrmod.Phone1);
			usrmod.IDNumber = AppMod.StringFixChars(usrmod.IDNumber);
			usrmod.Name = usrmod.FirstName + " " + usrmod.LastName;
			Gbl.User.Model = usrmod;
			resp = await Gbl.User.SaveToServer();
			// Only a numeric reply, read as the new user number, counts as registration; otherwise
			// the alert shows the server's text, or nothing if an exception was logged.
			if (Microsoft.VisualBasic.Information.IsNumeric(resp))
			{
				registered = true;
				resp = "Usuario registrado # " + resp + ", espere mensajes para iniciar sesión.";
			}
		}
		catch (Exception ex)
		{
			Gbl.FileLogError("Logup.RegisterClicked:" + ex.Message);
		}
		finally
		{
			// Runs on success and failure alike, so the spinner closes and the button is
			// re-enabled before the alert.
			loadingPopup.Close();

			btnRegister.IsEnabled = true;
			await DisplayAlert("Obtevan", resp, "OK");
			if (registered)
			{
				await Navigation.PushAsync(new Login());
			}
		}
	}
}
