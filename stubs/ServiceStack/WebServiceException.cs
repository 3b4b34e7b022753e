// Stand-in for ServiceStack (not served here): the error a service client raises for an error status.
// It carries the status through ServiceStack.Text's IHasStatusCode, which HttpUtils.IsUnauthorized/IsNotFound/IsAny500 read.
using System;

namespace ServiceStack
{
    public class WebServiceException : Exception, IHasStatusCode, IHasStatusDescription
    {
        public WebServiceException(string message) : base(message) { }

        public int StatusCode { get; set; }

        public string StatusDescription { get; set; }

        /// <summary>The raw body of the error response.</summary>
        public string ResponseBody { get; set; }

        /// <summary>The body read as the response type the call expected, when it could be read so.</summary>
        public object ResponseDto { get; set; }

        /// <summary>The body's responseStatus, when it has one.</summary>
        public ResponseStatus ResponseStatus { get; set; }
    }
}
