/*
 * Shows notifications read from a text file through a platform file service and closes the page
 * when the back control is tapped. The constructor reads the file, turns each non-empty line into
 * one notification of three fields, and binds the list once.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mitemex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageNotifications : ContentPage
    {
        public PageNotifications()
        {
            InitializeComponent();

            BackButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => BackTapped()),
            });

            var Lista = new List<clsNotification>();

            try
            {
                string Line = DependencyService.Get<iFileMethods>().ReadFile("Notifications.txt");
                // A result of "Error" or an empty string leaves the list empty.
                if (Line != "Error" && Line != "")
                {
                    var Container = Line.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string Tmp in Container)
                    {
                        var Tmp2 = Tmp.Split(new[] { "°°°" }, StringSplitOptions.None);
                        // A line with fewer than three fields throws here, and the catch then
                        // empties the whole list.
                        Lista.Add(new clsNotification(Tmp2[0], Tmp2[1], Tmp2[2]));
                    }
                }
            }
            catch (Exception)
            {
                Lista.Clear();
            }

            Notifications.ItemsSource = Lista;
        }

        public async void BackTapped()
        {

            // This removes the top page from the modal stack.
            await Navigation.PopModalAsync();
        }
    }
}
