/*
 * Runs a login page for a station: the user types a station code and password, and a platform
 * iAzure service checks them on a background thread. The call's ref outputs fill shared Support
 * fields, and its numeric result picks an alert. On success, a new station is added to the shared
 * list and appended to the file. Notifications are then re-registered for every station. Finally
 * the page either closes or opens the station list. A constructor flag decides whether both the
 * on-screen and the hardware back buttons can leave the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mitemex
{
    public partial class PageLogin : ContentPage
    {
        /// <summary>
        /// Set by the constructor and read by OnBackButtonPressed and after a successful login, so
        /// one value governs every way of leaving the page.
        /// </summary>
        public bool m_isBackButtonEnabled = true;

        public PageLogin(bool isBackButtonEnabled)
        {
            InitializeComponent();

            m_isBackButtonEnabled = isBackButtonEnabled;

            TapGestureRecognizer r = new TapGestureRecognizer();

            // A tap on BackButton runs BackTapped, which pops this modal page.
            r.Command = new Command(() => BackTapped());

            BackButton.GestureRecognizers.Add(r);

            if (m_isBackButtonEnabled)
            {
                BackButton.IsVisible = true;
            }
            else
            {
                BackButton.IsVisible = false;
            }
        }

        private void Code_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The connect button is enabled only at exactly 8 characters; typing a 7th or 9th
            // character disables it again.
            if (e.NewTextValue.Length == 8)
            {
                ConnectButton.IsEnabled = true;
            }
            else
            {
                ConnectButton.IsEnabled = false;
            }
        }

        public async void BackTapped()
        {
            await this.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Abilitiamo il tasto indietro del telefonino
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (m_isBackButtonEnabled)
            {
                return base.OnBackButtonPressed();
            }
            else
            {
                // Returning true marks the hardware back press as handled, so the page stays open
                // when back is disabled.
                return true;
            }
        }

        async void ConnectButton_Clicked(object sender, EventArgs e)
        {
            LoadingIndicator.IsRunning = true;

            // Disabilitiamo il pulsante
            ConnectButton.IsEnabled = false;

            // Contattiamo Azure e facciamo la login, fuori dal thread dell'interfaccia
            string StationName = "";
            string DeviceId = "";
            string TableData = "";

            // Task.Run keeps the UI thread responsive during the login call; the ref strings are
            // filled by Login and the returned code selects the branch below.
            int Code = await Task.Run(() => DependencyService.Get<iAzure>().Login(StationCodeText.Text, PasswordText.Text, ref StationName, ref DeviceId, ref TableData, Support.m_AzureServerName, Support.m_AzureDatabaseName, Support.m_AzureUserId, Support.m_AzurePassword));

            // These values are copied to Support whatever code comes back, before any check of the
            // result.
            Support.m_AzureTableData = TableData;
            Support.m_AzureTableDevice = DeviceId;

            // Riabilitiamo il pulsante
            ConnectButton.IsEnabled = true;
            LoadingIndicator.IsRunning = false;

            // Codes -2, -1 and 0 show an error and leave the page open; any code other than -2,
            // -1, 0 or 1 shows nothing at all.
            if (Code==-2)
            {
                // Problemi di connessione
                await DisplayAlert("Errore", "Errore generico", "OK");
            }
            else if (Code==-1)
            {
                // Non trova la stazione
                await DisplayAlert("Errore", "Codice centrale non disponibile", "OK");
            }
            else if (Code==0)
            {
                // Password errata
                await DisplayAlert("Errore", "Password", "OK");
            }
            else if (Code==1)
            {
                // La password corrisponde
                await DisplayAlert("Connessione ok", "Connessione alla centrale avvenuta con successo, per ricevere le notifiche è necessario un riavvio dell'app", "OK");

                clsStation Station = new clsStation(StationCodeText.Text, StationName, true, PasswordText.Text, true);

                // The station is added and appended to the file only if no station already in the
                // list has the same m_DeviceId, so logging in twice does not duplicate it.
                if (Support.m_ListStations.Exists(x => x.m_DeviceId == Station.m_DeviceId) == false)
                {
                    Support.m_ListStations.Add(Station);

                    // Scriviamo il file definitivo
                    clsFile.AppendFile(Station);
                }

                try
                {
                    // Scriviamo il DeviceId del nuovo dispositivo nella lista delle notifiche
                    List<string> ToRegister = new List<string>();

                    // The registration list is rebuilt from all known stations, not only the new
                    // one, so earlier stations stay registered.
                    foreach (clsStation OneStation in Support.m_ListStations)
                    {
                        ToRegister.Add(OneStation.m_DeviceId);
                    }

                    DependencyService.Get<iSettings>().UpdateNotifications(ToRegister);
                }
                catch (Exception e1)
                {
                    // A failure while updating notifications is only logged, and navigation below
                    // still runs.
                    System.Diagnostics.Debug.WriteLine("#### MITEMEX ### PAGE LOGIN ### EVENTI ### " + e1.Message);
                }

                // With back enabled the page just closes; otherwise the station list is pushed as
                // a new modal page on top.
                if (m_isBackButtonEnabled)
                {
                    await Navigation.PopModalAsync();
                }
                else
                {
                    // Chiudiamo tutte le pagine aperte e apriamo quella principale
                    await Navigation.PushModalAsync(new PageStationsList());
                }
            }
        }

        // Mostriamo un messaggio di aiuto
        async void HelpButton_Clicked(object sender, EventArgs e)
        {
            await DisplayAlert("Info", "Codice centrale : eccc Password : eccc", "OK");
        }

        // Abbandoniamo la pagina di login
        async void BackButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
