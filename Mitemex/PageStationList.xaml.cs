using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mitemex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageStationsList : ContentPage
    {

        public PageStationsList()
        {
            InitializeComponent();

            //inserico l'itemsource della guilistview
            guiListview.ItemsSource = Support.m_ListStations;

            // The settings image is a plain Image with no Clicked event, so a tap recognizer is
            // what makes it open the live measures page.
            SettingButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(()=> SettingButton_Clicked())
            });
            
        }

        //squando appare la pagina
        protected override void OnAppearing()
        {
            base.OnAppearing();


            // Puts the page back into its idle state each time it appears, in case a connect left
            // the loading indicator on and the buttons disabled.
            LoadingElement.IsVisible = false;
            FrameBackListview.IsVisible=true;
            ActivityBar.IsRunning = false;
            AddStationButton.IsEnabled = true;
            UpdateButton.IsEnabled = true;

            //aggiorno la lista
            guiListview.ItemsSource = null;
            // Resetting ItemsSource to null first makes the ListView rebuild its rows, because the
            // shared list is changed in place and the same instance is assigned again.
            guiListview.ItemsSource = Support.m_ListStations;




        }

        //lick sul button di cancellazione della centrale
        async private void DeleteClicked(object sender, EventArgs e)
        {
            //mi vengono passati due parametri 
            Button btn = (Button)sender;
            // CommandParameter is bound to m_DeviceId in the cell template, so the prompt shows
            // the device id of the row whose button was pressed.
            var answer = await DisplayAlert("Rimuovi centrale", "Vuoi veramente rimuovere la centrale " + btn.CommandParameter + "?", "Si", "No");


            if (answer)
            {
                //l'utente ha cliccato su si, tutte le informazioni vengono rimosse dai file
                int ResultDelRow = DependencyService.Get<iFileMethods>().DeleteRow((string)btn.CommandParameter, Support.m_FileName);
                //viene cancellata anche dalla lista
                for (int i = 0; i < Support.m_ListStations.Count; i++)
                {
                    if (Support.m_ListStations[i].m_DeviceId == (string)btn.CommandParameter)
                    {
                        // Stepping i back after RemoveAt keeps a following entry with the same
                        // device id from being skipped.
                        Support.m_ListStations.RemoveAt(i);
                        i--;
                    }
                }

                // Notifications are re-registered with the device ids still in the list; any
                // failure here is ignored so the deletion itself still completes.
                try
                {
                    var deviceids = new List<string>();

                    foreach(var item in Support.m_ListStations)
                    {
                        deviceids.Add(item.m_DeviceId);
                    }

                    DependencyService.Get<iSettings>().UpdateNotifications(deviceids);
                }
                catch(Exception)
                {
                }
               

                //aggiorno la lista nella guilistview
                guiListview.ItemsSource = null;
                guiListview.ItemsSource = Support.m_ListStations;

            }

        }

        //clicked nel bottone di aggiunta della centrale
        async private void AddStationClicked(object sender, EventArgs e)
        {
            //login 
            await Navigation.PushModalAsync(new PageLogin(true));

        }

        //quando viene premuto il bottone di aggiorna
        async private void UpdateClicked(object sender, EventArgs e)
        {
            //attivo l'indicatore di attivita
            LoadingElement.IsVisible = true;
            // The list is hidden and both buttons are disabled while updating, so a second update
            // or add cannot start on the same shared list.
            FrameBackListview.IsVisible = false;
            ActivityBar.IsRunning = true;
            AddStationButton.IsEnabled = false;
            UpdateButton.IsEnabled = false;
            //faccio partire il thread

            await Task.Delay(100);
            // The loop runs off the UI thread; the ItemsSource reset and DisplayAlert calls inside
            // it are handed to the UI thread, and the loop waits for them to be made.
            await Task.Run(() =>
            {
                //scarico delle misure l'ultima riga presente
                for (int i = 0; i < Support.m_ListStations.Count; i++)
                {
                    //chiamata ad azure per l'ultima riga
                    clsStation station = Support.m_ListStations[i];
                    // Station is passed by ref so Update can hand back a filled object; only its
                    // description is copied into the shared list when the result is 0.
                    int result = DependencyService.Get<iAzure>().Update(ref station, Support.m_AzureServerName, Support.m_AzureDatabaseName, Support.m_AzureUserId, Support.m_AzurePassword);

                    //result = 0 ok, la stazione è stata aggiornata da azure e metto la descrizione
                    if (result == 0)
                    {
                        Support.m_ListStations[i].m_Description = station.m_Description;
                    }
                    //result = -1 tabella della station non trovata, cancello la stazione
                    if (result == -1)
                    {
                        string deviceId = Support.m_ListStations[i].m_DeviceId;
                        int Deleted = DependencyService.Get<iFileMethods>().DeleteRow(deviceId, Support.m_FileName);
                        //viene cancellata anche dalla lista
                        for (int j = 0; j < Support.m_ListStations.Count; j++)
                        {
                            if (deviceId == Support.m_ListStations[j].m_DeviceId)
                            {
                                Support.m_ListStations.RemoveAt(j);
                                // Stepping j back after RemoveAt keeps a following duplicate of
                                // the same device id from being skipped.
                                j--;
                            }
                        }
                        // After a station with result -1 is removed, stepping i back keeps the
                        // element that shifted into slot i from being skipped; the inner loop
                        // removes every entry with that device id, not only slot i.
                        i--;

                        Device.InvokeOnMainThreadAsync(() =>
                        {
                            //aggiorno la lista nella guilistview
                            guiListview.ItemsSource = null;
                            guiListview.ItemsSource = Support.m_ListStations;
                            DisplayAlert("Errore", "La tabella relativa alla centrale : " + deviceId + "non è stata trovata e verrà cancellata dalla lista, le suggeriamo di contattare il nostro contatto di supporto", "OK");
                        }).Wait();
                    }

                    // Result -2 only shows an alert, so the station stays in the list and in the
                    // file.
                    if (result == -2)
                    {
                        Device.InvokeOnMainThreadAsync(() => { DisplayAlert("Errore", "Aggiornamento della centrale " + Support.m_ListStations[i].m_DeviceId + "non riuscito", "OK"); }).Wait();
                    }
                }


            });

            //scrivo il file con i device aggiornati
            clsFile.WriteFile(Support.m_ListStations);

            //aggiorno la lista
            guiListview.ItemsSource = null;
            guiListview.ItemsSource = Support.m_ListStations;

            //disattivo l'indicatore di attivita
            LoadingElement.IsVisible = false;
            FrameBackListview.IsVisible = true;
            ActivityBar.IsRunning = false;
            AddStationButton.IsEnabled = true;
            UpdateButton.IsEnabled = true;

        }

        //il button della list view è stato cliccato
        async private void ConnectClicked(object sender, EventArgs e)
        {
            //passo alla pagina degli sensori selezionati
            Button btn = (Button)sender;

            //attivo l'indicatore di attivita
            LoadingElement.IsVisible = true;
            FrameBackListview.IsVisible = false;
            ActivityBar.IsRunning = true;
            AddStationButton.IsEnabled = false;
            UpdateButton.IsEnabled = false;

            //aggiorno la data di ultima connessione della stazione
            for (int i = 0; i < Support.m_ListStations.Count; i++)
            {
                // Every entry matching the device id gets the same access time, and the file is
                // rewritten before loading so the date is saved even if the load fails.
                if (Support.m_ListStations[i].m_DeviceId == (string)btn.CommandParameter)
                {
                    Support.m_ListStations[i].m_LastAccessDate = DateTime.Now;
                }
            }
            //scrivo il file con i device aggiornati
            clsFile.WriteFile(Support.m_ListStations);

            //inserisco i dati nella lista
            await Task.Run(() =>
            {
                //carico dei sensori della centrale selezioanata 
                Support.DetailedMeasuresListToday = DependencyService.Get<iAzure>().DetailedData((string)btn.CommandParameter, DateTime.Now, Support.m_AzureServerName, Support.m_AzureDatabaseName, Support.m_AzureUserId, Support.m_AzurePassword);
                //caricamento dei sensori
                clsCaricamentoSensori cs = new clsCaricamentoSensori();

                // Support.tmpList is emptied first, so it holds only this connect's sensors.
                Support.tmpList.Clear();
                for (int i = 0; i < Support.DetailedMeasuresListToday.Measures.Count; i++)
                {
                    Support.tmpList.Add(cs.SelezionaTipo(Support.DetailedMeasuresListToday.Measures[i]));
                }

            });

            // The measures page opens only after the background load has finished, so the shared
            // measure lists are filled by then.
            await Navigation.PushModalAsync(new PageMeasures((string)btn.CommandParameter));


        }

        //apre la pagina delle misure live
        async public void SettingButton_Clicked()
        {
            await Navigation.PushModalAsync(new PageLiveMeasures(), true);
        }

        //clicked sulla listview
        private void guiListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }
    }
}
