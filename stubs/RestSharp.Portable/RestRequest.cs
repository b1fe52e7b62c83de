// Stand-in for RestSharp.Portable's RestRequest: the method, the resource with its {name} segments,
// query parameters and a body sent as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace RestSharp.Portable
{
    public class RestRequest
    {
        private readonly Dictionary<string, string> urlSegments = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, string>> queryParameters = new List<KeyValuePair<string, string>>();

        public HttpMethod Method { get; set; } = HttpMethod.Get;

        public string Resource { get; set; }

        public object Body { get; private set; }

        public RestRequest AddUrlSegment(string name, object value)
        {
            this.urlSegments[name] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return this;
        }

        public RestRequest AddQueryParameter(string name, object value)
        {
            this.queryParameters.Add(new KeyValuePair<string, string>(name, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
            return this;
        }

        public RestRequest AddBody(object body)
        {
            this.Body = body;
            return this;
        }

        internal string BuildUri()
        {
            var path = this.Resource ?? string.Empty;
            foreach (var segment in this.urlSegments)
                path = path.Replace("{" + segment.Key + "}", Uri.EscapeDataString(segment.Value));
            if (this.queryParameters.Count == 0)
                return path;
            return path + "?" + string.Join("&", this.queryParameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
        }
    }
}
