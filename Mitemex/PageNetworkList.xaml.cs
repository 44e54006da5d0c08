/*
 * Lists Wi-Fi networks through the platform iWifi dependency service, remembers the tapped network
 * name and connects to it, first with a password kept by clsFile and otherwise with one typed into
 * the overlay. The Network field links these steps: WifiList_ItemTapped sets it and both connect
 * handlers read it, so a network should be tapped before either connect runs. A successful
 * connection opens PageLiveMeasures as a modal page. Android calls return directly, while Windows
 * and WinPhone calls are awaited.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mitemex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageNetworkList : ContentPage
    {
        /// <summary>
        /// Name of the last tapped network. It stays empty until an item is tapped.
        /// </summary>
        public string Network = "";
        public PageNetworkList()
        {
            InitializeComponent();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {

            if (Device.OS == TargetPlatform.Android)
            {
                    // On platforms other than Android, Windows and WinPhone, neither branch runs
                    // and the list is left unchanged.
                    WifiList.ItemsSource = DependencyService.Get<iWifi>().GetWifiNetworks();
            }

            if (Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone)
            {
                WifiList.ItemsSource = await DependencyService.Get<iWifi>().GetWifiNetworksUWP();
            }

        }

        private async void WifiList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast expects every item in ItemsSource to be a string.
            Network = (String)e.Item;
        }

        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(true);
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = false;
            WifiList.IsEnabled = true;
        }

        private async void OkButton_Clicked(object sender, EventArgs e)
        {

            // Result codes handled below are 1 for connected, 0 for a connection error and -1 for
            // a wrong password. The value stays 0 when neither platform branch runs.
            int result=0;

            if (Device.OS == TargetPlatform.Android)
            {
                result = DependencyService.Get<iWifi>().Connect(Network, PasswordText.Text);
            }

            if (Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone)
            {
                result = await DependencyService.Get<iWifi>().ConnectUWP(Network, PasswordText.Text);
            }


            if (result == 1)
            {
                WifiList.IsEnabled = true;
                overlay.IsVisible = false;

                // Appends an entry only when the network is not found and otherwise updates its
                // stored password.
                if (clsFile.CheckExistNetwork(Network)==false)
                {
                    clsFile.AppendFileNetwork(Network, PasswordText.Text);
                }
                else
                {
                    clsFile.UpdateNetworkPassoword(Network, PasswordText.Text);
                }
                overlay.IsVisible = false;
                await this.Navigation.PushModalAsync(new PageLiveMeasures(), true);
            }
            else if (result==0)
            {
                await DisplayAlert("Error", "Connection error","OK");
                overlay.IsVisible = false;
                WifiList.IsEnabled = true;
            }
            else if (result == -1)
            {
                await DisplayAlert("Error", "The password is not correct", "OK");
                // After a wrong password the overlay stays open and the list stays disabled, so
                // the user can try again.
                overlay.IsVisible = true;
            }

            // Cleared after every attempt, whatever the result.
            PasswordText.Text = "";
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {

            int result=0;

            string passoword = clsFile.ReadFileNetwork(Network);

            // When the read returns this marker string, no connection is attempted and result
            // stays 0, so the else branch runs.
            if (passoword != "ç°Error°ç")
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    result = DependencyService.Get<iWifi>().Connect(Network, passoword);
                }

                if (Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone)
                {
                    result = await DependencyService.Get<iWifi>().ConnectUWP(Network, passoword);
                }
            }

            if (result == 1)
            {
                WifiList.IsEnabled = true;
                overlay.IsVisible = false;
                await this.Navigation.PushModalAsync(new PageLiveMeasures(), true);
            }
            else
            {
                // Any failure, including a missing saved password, opens the overlay and locks the
                // list until OkButton or CancelButton closes it.
                overlay.IsVisible = true;
                WifiList.IsEnabled = false;
            }
        }

    }
}
