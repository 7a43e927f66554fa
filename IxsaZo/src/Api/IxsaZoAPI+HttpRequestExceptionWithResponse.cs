/*
 * An HttpRequestException that can carry the HttpResponseMessage of a failed request, so that
 * error handling can read the status code. The constructors mirror the base exception's, and some
 * of them also store the response. The stored response is read-only after construction, and
 * HttpExceptionStatusCode reads the code through it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.Serialization.Json;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI : IDisposable {
        /// <summary>
        /// Carries the failed response so callers can inspect its status code.
        /// </summary>
        public class HttpRequestExceptionWithResponse : HttpRequestException {

            /// <summary>
            /// These three plain constructors leave HttpResponseMessage null.
            /// </summary>
            public HttpRequestExceptionWithResponse() : base() { }
            public HttpRequestExceptionWithResponse(string message) : base(message) { }
            public HttpRequestExceptionWithResponse(string message, System.Exception innerException) : base(message, innerException) { }

            /// <summary>
            /// Leaves the base message at its default.
            /// </summary>
            public HttpRequestExceptionWithResponse(HttpResponseMessage httpResponseMessage) {
                HttpResponseMessage = httpResponseMessage;
            }

            public HttpRequestExceptionWithResponse(string message, HttpResponseMessage httpResponseMessage) : this(message) {
                HttpResponseMessage = httpResponseMessage;
            }

            public HttpRequestExceptionWithResponse(string message, Exception innerException, HttpResponseMessage httpResponseMessage) : this(message, innerException) {
                HttpResponseMessage = httpResponseMessage;
            }

            /// <summary>
            /// Set only in the constructors; HttpExceptionStatusCode reads it on each access, for
            /// example giving 404 NotFound.
            /// </summary>
            public HttpResponseMessage HttpResponseMessage { get; }

            /// <summary>
            /// Null when no response was attached.
            /// </summary>
            public HttpStatusCode? HttpExceptionStatusCode => HttpResponseMessage?.StatusCode;
        }
    }
}
