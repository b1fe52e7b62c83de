/*
 * Checks internet access by requesting a fixed public web page and counting an HTTP 200 response
 * as available. Web errors, including connection failures, give false instead of an exception.
 */
namespace ValneTra.ServiceAccessLayer
{
    using System.Net;
    using System.Security.Cryptography;
    using System.Threading.Tasks;

    public class InternetUnavailableException : System.Exception
    {
        public InternetUnavailableException() { }
        public InternetUnavailableException(string message) : base(message) { }
        public InternetUnavailableException(string message, System.Exception inner) : base(message, inner) { }
    }

    public static class Reachability
    {
        public static async Task<bool> GetIsInternetAvailableAsync()
        {
            bool result = false;
            try
            {
                var internetAvailableRequest = (HttpWebRequest)WebRequest.Create("http://www.google.com");
                // HttpWebRequest throws WebException for non-success status codes and network
                // failures, so those cases end in the catch below. Other exception types propagate
                // to the caller.
                using (var internetAvailableResponse = (HttpWebResponse)await internetAvailableRequest.GetResponseAsync())
                {
                    if (internetAvailableResponse.StatusCode == HttpStatusCode.OK)
                        result = true;
                    else
                        result = false;
                }

            }
            catch (WebException)
            {
                result = false;
            }
            return result;
        }
    }
}
