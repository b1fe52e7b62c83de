// Stand-in for RestSharp.Portable's authenticators: HTTP Basic credentials on every request.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace RestSharp.Portable
{
    public interface IAuthenticator
    {
        void Authenticate(HttpRequestMessage message);
    }
}

namespace RestSharp.Portable.Authenticators
{
    public class HttpBasicAuthenticator : IAuthenticator
    {
        private readonly string parameter;

        public HttpBasicAuthenticator(string username, string password)
        {
            this.parameter = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        public void Authenticate(HttpRequestMessage message)
        {
            message.Headers.Authorization = new AuthenticationHeaderValue("Basic", this.parameter);
        }
    }
}
