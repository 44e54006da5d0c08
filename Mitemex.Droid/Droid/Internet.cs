/*
 * Reports whether the internet is reachable by sending an HTTP request to a fixed address with a
 * 5-second timeout. It returns true once any response arrives and false on a WebException, which
 * includes timeouts and error status codes. Other exception types propagate to the caller.
 */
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
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urltouse);
                request.Timeout = 5000;
                WebResponse response = request.GetResponse();
                // Closing the response releases the underlying connection.
                response.Close();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
