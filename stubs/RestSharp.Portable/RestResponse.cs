// Stand-in for RestSharp.Portable's responses: status, success and the headers.
using System.Net;
using System.Net.Http.Headers;

namespace RestSharp.Portable
{
    public interface IRestResponse
    {
        bool IsSuccess { get; }

        HttpStatusCode StatusCode { get; }

        HttpHeaders Headers { get; }

        string Content { get; }
    }

    public interface IRestResponse<T> : IRestResponse
    {
        T Data { get; }
    }

    internal class RestResponse : IRestResponse
    {
        public bool IsSuccess { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public HttpHeaders Headers { get; set; }

        public string Content { get; set; }
    }

    internal class RestResponse<T> : RestResponse, IRestResponse<T>
    {
        public T Data { get; set; }
    }
}
