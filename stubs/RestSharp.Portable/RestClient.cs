// Stand-in for RestSharp.Portable's RestClient (the package is served by no registry here):
// only what ServerAccess calls, handing the work to HttpClient and Newtonsoft.Json.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RestSharp.Portable
{
    public class RestClient
    {
        private readonly HttpClient httpClient = new HttpClient();
        private readonly string baseUrl;

        public RestClient(string baseUrl)
        {
            this.baseUrl = baseUrl.TrimEnd('/') + "/";
        }

        public IAuthenticator Authenticator { get; set; }

        public async Task<IRestResponse> Execute(RestRequest request)
        {
            var message = new HttpRequestMessage(request.Method, new Uri(new Uri(this.baseUrl), request.BuildUri()));
            if (request.Body != null)
                message.Content = new StringContent(JsonConvert.SerializeObject(request.Body), Encoding.UTF8, "application/json");
            if (this.Authenticator != null)
                this.Authenticator.Authenticate(message);

            using (var answer = await this.httpClient.SendAsync(message).ConfigureAwait(false))
            {
                return new RestResponse
                {
                    StatusCode = answer.StatusCode,
                    IsSuccess = answer.IsSuccessStatusCode,
                    Headers = answer.Headers,
                    Content = await answer.Content.ReadAsStringAsync().ConfigureAwait(false)
                };
            }
        }

        public async Task<IRestResponse<T>> Execute<T>(RestRequest request)
        {
            var response = (RestResponse)await this.Execute(request).ConfigureAwait(false);
            var typed = new RestResponse<T>
            {
                StatusCode = response.StatusCode,
                IsSuccess = response.IsSuccess,
                Headers = response.Headers,
                Content = response.Content
            };
            if (typed.IsSuccess && !string.IsNullOrEmpty(typed.Content))
                typed.Data = JsonConvert.DeserializeObject<T>(typed.Content);
            return typed;
        }
    }
}
