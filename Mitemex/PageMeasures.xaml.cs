/*
 * Shows the latest readings of one station and refreshes them on load, on a 60-second timer and on
 * the update button. The constructor reads the station's sensors through the iAzure service, lays
 * out the page for phone or larger screens, and restores a saved favourite type and address from
 * Application.Current.Properties. UpdateData calls Update, which sends the first temperature and
 * humidity readings to fixed labels and the favourite reading to the gauge, and returns the rest
 * for the list view. The favourite fields and LastCircleColor are shared by all these paths, and
 * Support.m_ListSensors is replaced on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Mitemex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageMeasures : ContentPage
    {
        /// <summary>
        /// Device id matched against Support.m_ListStations, and used in the saved-property keys
        /// and in every detail page opened from here.
        /// </summary>
        public string StationId;
        /// <summary>
        /// Reading type shown in the gauge. Update compares it with each row's m_Type, and
        /// MenuItem_Clicked or a saved property replaces it.
        /// </summary>
        public String selector = "IAQ";
        /// <summary>
        /// Gauge address as text. It must hold an integer, because Update passes it to int.Parse.
        /// </summary>
        public String address = "250";
        public String HumidityAddress = "250";
        public String TemperatureAddress = "250";
        public SKPoint[] collection = new SKPoint[25];
        public List<int> Points = new List<int>();
        /// <summary>
        /// Set by UpdateIAQIndicator to the hex colour of the current air quality band.
        /// </summary>
        public String ColorString = "#32e848";
        /// <summary>
        /// Image name of the last band applied, so image sources are only reassigned when the band
        /// changes. The non-IAQ gauge branch stores "CircleVeryBad.png", which differs from every
        /// sphere name, so the next IAQ reading reapplies its band.
        /// </summary>
        public String LastCircleColor = "";
        /// <summary>
        /// Forces the first band to be applied even if LastCircleColor already matches.
        /// </summary>
        public Boolean FirstCircleLoad = true;

        public PageMeasures(String _StationId)
        {
            InitializeComponent();

            StationId = _StationId;

            // Read here so the default addresses below can come from it. Update reads the data
            // again before anything is shown.
            Support.m_ListSensors = DependencyService.Get<iAzure>().ReadLastData(StationId , Support.m_AzureServerName, Support.m_AzureDatabaseName, Support.m_AzureUserId, Support.m_AzurePassword);

            // Index 2 is read only when the station has three sensors or more; else the addresses
            // keep their defaults. All three addresses start from the same sensor. The favourite
            // lookup below may replace the gauge address, and Update the other two.
            if (Support.m_ListSensors != null && Support.m_ListSensors.Count > 2)
            {
                address = Support.m_ListSensors[2].m_Address.ToString();
                HumidityAddress = Support.m_ListSensors[2].m_Address.ToString();
                TemperatureAddress = Support.m_ListSensors[2].m_Address.ToString();
            }

            CodeText.Text = "Code : " + _StationId;

            // Phones keep the gauge at its normal size. Other idioms scale it by 1.6 and push the
            // Good and Bad labels farther out so they stay beside the larger ring.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                IndicatorScale.Scale = 1.0;
                AirQualityGood.TranslationX = -100;
                AirQualityGood.TranslationY = -54;
                AirQualityBad.TranslationX = 95;
                AirQualityBad.TranslationY = -54;
            }
            else
            {
                IndicatorScale.Scale = 1.6;
                AirQualityGood.TranslationX = -130;
                AirQualityGood.TranslationY = -80;
                AirQualityBad.TranslationX = 125;
                AirQualityBad.TranslationY = -80;
            }

            // The keys are written by MenuItem_Clicked. If no key is found for this station, the
            // IAQ default and the address chosen above stay in place.
            foreach (var x in Application.Current.Properties)
            {                
                if (x.Key == "Type_" + StationId)
                {
                    selector = (string)x.Value;                   
                }

                if(x.Key == "Address_" + StationId)
                {
                    address = (string)x.Value;
                }

            }

            // Fills the page at once, because the timer's first tick only comes after 60 seconds.
            UpdateData();

            // Returning true from TimerLoop keeps the 60-second timer running, until the page is
            // popped.
            Device.StartTimer(new TimeSpan(0, 0, 0, 60, 0), TimerLoop);

            BackButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => BackTapped())
            });

            HumidityUI.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => HumidityTap())
            });

            TemperatureUI.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => TemperatureTap())
            });

            IndicatorSphere.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => AirQualityTap())
            });

            AirQualityText.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => AirQualityTap())
            });
        }

        /// <summary>
        /// Each tap opens the detail page modally. Temperature and humidity pass their unit as the
        /// type and the address Update last stored for them.
        /// </summary>
        public async void TemperatureTap()
        {
            await Navigation.PushModalAsync(new PageMeasureDetail(StationText.Text, "'C", StationId, TemperatureAddress));
        }

        public async void HumidityTap()
        {
            await Navigation.PushModalAsync(new PageMeasureDetail(StationText.Text, "%", StationId, HumidityAddress));
        }

        public async void AirQualityTap()
        {
            await Navigation.PushModalAsync(new PageMeasureDetail(StationText.Text, selector, StationId, address));
        }

        /// <summary>
        /// Stops the timer as soon as this page is no longer on the main page's modal stack. So the
        /// page must be pushed modally for the periodic refresh to keep running.
        /// </summary>
        bool TimerLoop()
        {
            if (!Application.Current.MainPage.Navigation.ModalStack.Contains(this))
                return false;
            UpdateData();
            return true;
        }

        /// <summary>
        /// The button is disabled while the data is read, so a manual refresh cannot start during
        /// one.
        /// </summary>
        public  void UpdateData()
        {
            UpdateButton.IsEnabled = false;

            List<cls_DataGUI> LocalGUI = Update();

            List<cls_DataGUI> m_ListGUI = (List<cls_DataGUI>)guiListview.ItemsSource;

            // Compares rows by type and address only, so a change in values alone keeps the bound
            // list and its scroll position.
            if (m_ListGUI != null && m_ListGUI.Select(x => (x.m_Type, x.m_Address)).SequenceEqual(LocalGUI.Select(x => (x.m_Type, x.m_Address))))
            {
                // Overwrites each existing row's value in place from the fresh list by index, when
                // the fresh list has the same rows, in the same order, as the one bound to the list
                // view.
                for (int i = 0; i < m_ListGUI.Count; i++)
                {                    
                    m_ListGUI[i].m_Value = LocalGUI[i].m_Value;
                }

                // Clearing first makes the list view read the same instance again. Assigning the
                // same reference on its own would not count as a change.
                guiListview.ItemsSource = null;
                guiListview.ItemsSource = m_ListGUI;
            }
            else
            {
                // Calls Update a second time instead of reusing LocalGUI, so the station is read
                // again and the labels are set twice on the first load or when the rows changed.
                guiListview.ItemsSource = Update();
            }

            UpdateButton.IsEnabled = true;
        }


        /// <summary>
        /// Besides building the list, this sets the header, the last-update text, the temperature
        /// and humidity labels and the gauge as side effects.
        /// </summary>
        public List<cls_DataGUI> Update()
        {
            List<cls_DataGUI> LocalList = new List<cls_DataGUI>();

            // The loop stops at the first station whose id matches. If none matches, the header
            // keeps its previous text.
            foreach (clsStation x in Support.m_ListStations)
            {
                if (x.m_DeviceId == StationId)
                {
                    // Shortens long station names to 21 characters plus "..", so the header stays
                    // at 23 characters. Only the header is shortened; the station keeps its name.
                    string description = x.m_Description;
                    // A name of up to 24 characters is shown whole. A 30-character name becomes
                    // its first 21 characters plus "..".
                    if (description.Length > 24)
                    {
                        description = description.Remove(21);
                        description = description + "..";
                    }

                    StationText.Text = description;
                    break;
                }
            }


            // Empties the old list object before the static reference is replaced by a fresh read.
            if (Support.m_ListSensors != null) Support.m_ListSensors.Clear();
            Support.m_ListSensors = DependencyService.Get<iAzure>().ReadLastData(StationId, Support.m_AzureServerName, Support.m_AzureDatabaseName, Support.m_AzureUserId, Support.m_AzurePassword);

            LastUpdateText.Text = "Last update : " + Support.LastUpdate.ToString();


            clsCaricamentoSensori LocalGUIData = new clsCaricamentoSensori();

            // Every row from SelezionaTipo goes either to a fixed label, to the gauge or into
            // NewList.
            List<cls_DataGUI> ListCopy = LocalGUIData.SelezionaTipo(Support.m_ListSensors);

            List<cls_DataGUI> NewList = new List<cls_DataGUI>();

            // Each flag lets only the first row of its kind reach its label or the IAQ ring.
            Boolean FirstT = true,FirstH=true,FirstI=true;

            for (int i = 0; i < ListCopy.Count; i++)
            {
                // Only the first temperature and first humidity reading go to the fixed labels,
                // and their taps open the detail of that reading's address. Later ones of the
                // same type fall through to the gauge or side-list branch.
                if (ListCopy[i].m_Type == "'C" & FirstT)
                {
                    TemperatureText.FormattedText = ListCopy[i].m_Value;
                    TemperatureAddress = ListCopy[i].m_Address.ToString();
                    FirstT = false;
                }
                else if (ListCopy[i].m_Type == "%" & FirstH)
                {
                    HumidityText.FormattedText = ListCopy[i].m_Value;
                    HumidityAddress = ListCopy[i].m_Address.ToString();
                    FirstH = false;
                }
                else 
                {             
                    // The gauge takes a row only when both its type and its address match the
                    // favourite. Every other row stays in the side list.
                    if (selector == ListCopy[i].m_Type && int.Parse(address) == ListCopy[i].m_Address)
                    {                        
                        // Spans[1] holds the number. Values shorter than four characters get size
                        // 80 and longer ones 60. The IAQ branch resets the size to 80 either way.
                        if(ListCopy[i].m_Value.Spans[1].Text.Length<4) { AirQualityValue.FontSize = 80; }
                        else { AirQualityValue.FontSize = 60; }
                          
                        if ((ListCopy[i].m_Type == "IAQ" ) & FirstI)
                        {
                            AirQualityValue.FontSize = 80;

                            AirQualityRing.IsVisible = true;
                            IndicatorSphere.IsVisible = true;
                            AirQualityGood.IsVisible = true;
                            AirQualityBad.IsVisible = true;
                            AirQualityTitle.Text = "Interior Air Quality";
                            AirQualityValue.Text = ListCopy[i].m_Value.Spans[1].Text;

                            // The text is parsed and rounded, so "87.6" becomes 88, which falls in
                            // the Average band.
                            UpdateIAQIndicator((int)Math.Round(double.Parse(AirQualityValue.Text)));

                            FirstI = false;
                        }
                        else
                        {
                            // For a type other than IAQ, the ring and its labels are hidden, the
                            // type name replaces the band text, and a fixed circle image is used.
                            AirQualityTitle.Text = "";
                            AirQualityValue.Text = ListCopy[i].m_Value.Spans[1].Text;
                            AirQualityText.Text = ListCopy[i].m_Type;

                            if (LastCircleColor != "CircleVeryBad.png")
                                AirQualityColor.Source = "CircleVeryBad.png";

                            AirQualityRing.IsVisible = false;
                            IndicatorSphere.IsVisible = false;
                            AirQualityGood.IsVisible = false;
                            AirQualityBad.IsVisible = false;

                            FirstI = false;
                            LastCircleColor = "CircleVeryBad.png";
                        }
                        
                    }
                    else
                    {
                        NewList.Add(ListCopy[i]);
                    }
                }
            }

            return NewList;

        }

        /// <summary>
        /// Integer arithmetic maps 0..200 onto 100..0 degrees. For example, 0 gives 100, 87 gives
        /// 100 - 43 = 57, and 200 gives 0.
        /// </summary>
        public void UpdateIAQIndicator(int value)
        {
            if (value < 201)
            {
                try
                {
                    IndicatorSphere.Rotation = 100 - value / 2;
                }
                catch (Exception) { }
            }
            else
            {
                try
                {
                    // Above 200 the rotation goes on from 0 to -100 over 201..500. For example,
                    // 350 gives -(150 * 100 / 300) = -50 degrees. There is no lower clamp, so 800
                    // gives -200 degrees.
                    IndicatorSphere.Rotation = -((value - 200) * 100 / 300);
                }
                catch (Exception){}
            }

            // The bands are: below 51 Good (negatives included), 51 to 100 Average, 101 to 150
            // Little bad, 151 to 200 Bad, 201 to 300 Worse, and above 300 Very bad. Only the band
            // that matches runs, and it sets the colour, both images and the label together.
            if (value < 51)
            {
                if (LastCircleColor != "CircleSphereGood.png" || FirstCircleLoad)
                {
                    ColorString = "#32e848";
                    AirQualityColor.Source = "CircleGood.png";
                    AirQualityText.Text = "Good";
                    IndicatorSphere.Source = "CircleSphereGood.png";
                    LastCircleColor = "CircleSphereGood.png";
                    FirstCircleLoad = false;
                }
            }
            if (value > 50 && value < 101)
            {
                if (LastCircleColor != "CircleSphereAverage.png" || FirstCircleLoad)
                {
                    ColorString = "#ffd300";
                    AirQualityColor.Source = "CircleAverage.png";
                    AirQualityText.Text = "Average";
                    IndicatorSphere.Source = "CircleSphereAverage.png";
                    LastCircleColor = "CircleSphereAverage.png";
                    FirstCircleLoad = false;
                }
            }
            if (value > 100 && value < 151)
            {
                if (LastCircleColor != "CircleSphereLittleBad.png" || FirstCircleLoad)
                {
                    ColorString = "#ff7500";
                    AirQualityColor.Source = "CircleLittleBad.png";
                    AirQualityText.Text = "Little bad";
                    IndicatorSphere.Source = "CircleSphereLittleBad.png";
                    LastCircleColor = "CircleSphereLittleBad.png";
                    FirstCircleLoad = false;
                }
            }
            if (value > 150 && value < 201)
            {
                if (LastCircleColor != "CircleSphereBad.png" || FirstCircleLoad)
                {
                    ColorString = "#ff0d04";
                    AirQualityColor.Source = "CircleBad.png";
                    AirQualityText.Text = "Bad";
                    IndicatorSphere.Source = "CircleSphereBad.png";
                    LastCircleColor = "CircleSphereBad.png";
                    FirstCircleLoad = false;
                }
            }
            if (value > 200 && value < 301)
            {
                if (LastCircleColor != "CircleSphereWorse.png" || FirstCircleLoad)
                {
                    ColorString = "#780338";
                    AirQualityColor.Source = "CircleWorse.png";
                    AirQualityText.Text = "Worse";
                    IndicatorSphere.Source = "CircleSphereWorse.png";
                    LastCircleColor = "CircleSphereWorse.png";
                    FirstCircleLoad = false;
                }
            }
            if (value > 300)
            {
                if (LastCircleColor != "CircleSphereVeryBad.png" || FirstCircleLoad)
                {
                    ColorString = "#2c3a41";
                    AirQualityColor.Source = "CircleVeryBad.png";
                    AirQualityText.Text = "Very bad";
                    IndicatorSphere.Source = "CircleSphereVeryBad.png";
                    LastCircleColor = "CircleSphereVeryBad.png";
                    FirstCircleLoad = false;
                }
            }
        }

        /// <summary>
        /// Clears the selection at once so the tapped row does not stay highlighted. Navigation
        /// happens in guiListview_ItemTapped.
        /// </summary>
        void guiListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;           
        }

        public async void BackTapped()
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Opens the detail page for the tapped row's own type and address.
        /// </summary>
        async void guiListview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            cls_DataGUI x = (cls_DataGUI)e.Item;
            await Navigation.PushModalAsync(new PageMeasureDetail(StationText.Text, x.m_Type, StationId, x.m_Address.ToString()));
        }


        /// <summary>
        /// The menu item carries the reading type in CommandParameter and the address in ClassId.
        /// Both are saved as this station's favourite.
        /// </summary>
        void MenuItem_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = (MenuItem)sender;
            try
            {
                // Each key is removed before it is added, because Add fails when the key already
                // exists. The save is not awaited.
                Application.Current.Properties.Remove("Type_" + StationId);
                Application.Current.Properties.Remove("Address_" + StationId);
                Application.Current.Properties.Add("Type_" + StationId, (string)menuitem.CommandParameter);
                Application.Current.Properties.Add("Address_" + StationId, menuitem.ClassId);
                Application.Current.SavePropertiesAsync();
            }
            catch (Exception)
            {

            }

            // Runs even if saving failed, so the new favourite applies for this session.
            selector = (string) menuitem.CommandParameter;
            address = menuitem.ClassId;
            UpdateButton.IsEnabled = false;
            // Clearing the source makes UpdateData rebuild the list. The chosen row leaves the
            // list and the previous gauge reading returns to it.
            guiListview.ItemsSource = null;
            UpdateData();
            UpdateButton.IsEnabled = true;
        }

        /// <summary>
        /// Opens the notifications page modally.
        /// </summary>
        async void NotificaionsButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new PageNotifications());
        }

        /// <summary>
        /// Manual refresh. It uses the same path as the timer.
        /// </summary>
        void UpdateButton_Clicked(object sender, EventArgs e)
        {
            UpdateData();
        }
    }
}
