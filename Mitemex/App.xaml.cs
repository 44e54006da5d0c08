using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mitemex {
	public partial class App : Application 
	{

		public App ()
		{
			InitializeComponent ();


			Support.m_ListStations.Clear ();
			// Stations must be loaded before the first page is chosen, because an empty list sends
			// the user to login instead of the station list.
			Support.m_ListStations = clsFile.ReadFile ();
			Support.m_isInternetAvalable = DependencyService.Get<iInternet>().isInternetAvailable();

		    // Offline always shows the warning page, even when stations are saved.
		    if (Support.m_isInternetAvalable)
		        if (Support.m_ListStations.Count > 0)
			        MainPage = new PageStationsList();
		        else
                    MainPage = new PageLogin(false);
            else
                MainPage = new PageInternetWarning();
		}

		/// <summary>
		/// Called when the application starts. Temporary not in use.
		/// </summary>
		protected override void OnStart ()
		{
			
		}

		/// <summary>
		/// Called when the application goes to sleep. Temporary not in use.
		/// </summary>
		protected override void OnSleep ()
		{
			
		}

		/// <summary>
		/// Called when the application resumes. Temporary not in use.
		/// </summary>
		protected override void OnResume ()
		{
			
		}
	}
}
