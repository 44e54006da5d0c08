/*
 * Shown when no connection is detected; the first button re-checks connectivity and opens the
 * station list if stations are stored, else login, while the second opens live measures with no
 * check.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Mitemex {
	/// <summary>
	/// Class responsible for situation where Internet is <b>not</b> available.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageInternetWarning : ContentPage {
		public PageInternetWarning () {
			InitializeComponent ();
		}

		async private void Button_Clicked (object sender, EventArgs e)
		{
			// Writes the shared Support flag instead of a local, so the fresh result is kept for
			// later checks.
			Support.m_isInternetAvalable = DependencyService.Get<iInternet>().isInternetAvailable();
			if (Support.m_isInternetAvalable) {
				if (Support.m_ListStations.Count > 0)
					await Navigation.PushModalAsync(new PageStationsList());
				else
					await Navigation.PushModalAsync(new PageLogin(false));
			}
			else
			{
				await DisplayAlert("Error", "Internet unavailable", "OK");
			}
		}

		async private void Button_Clicked_1 (object sender, EventArgs e)
		{
			await Navigation.PushModalAsync (new PageLiveMeasures());
		}
	}
}
