// Stand-in for RestSharp.Portable's responses: status, success and the URI of the resource that answered.
using System;
using System.Net;

namespace RestSharp.Portable
{
    public interface IRestResponse
    {
        bool IsSuccess { get; }

        HttpStatusCode StatusCode { get; }

        Uri ResponseUri { get; }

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

        public Uri ResponseUri { get; set; }

        public string Content { get; set; }
    }

    internal class RestResponse<T> : RestResponse, IRestResponse<T>
    {
        public T Data { get; set; }
    }
}
