using System.Net;

[assembly: Xamarin.Forms.Dependency(typeof(Mitemex.Droid.Internet))]

namespace Mitemex.Droid
{
    public class Internet : iInternet
    {
        public bool isInternetAvailable()
        {
            string urltouse = "http://google.com";
            try
            {
                HttpWebRequest r = (HttpWebRequest)WebRequest.Create(urltouse);
                r.Timeout = 5000;
                WebResponse rr = r.GetResponse();
                rr.Close();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
