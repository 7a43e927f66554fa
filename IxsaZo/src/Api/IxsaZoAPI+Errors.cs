using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        /// <summary>
        /// Validation errors from the service, by field name.
        /// </summary>
        [DataContract]
        public abstract class Errors {
            public abstract ICollection<string> Keys { get; }
            public abstract string FirstValueForKey(string key);
        }

        /// <summary>
        /// The service refused the request's data (422). No retry policy retries it.
        /// </summary>
        public class ErrorsException : Exception {
            public ErrorsException(HttpResponseMessage response, Errors errors) : base(errors?.ToString()) {
                Response = response;
                Errors = errors;
            }

            public ErrorsException(string message, Exception innerException) : base(message, innerException) { }

            public HttpResponseMessage Response { get; }
            public Errors Errors { get; }
        }

        /// <summary>
        /// The store receipt was refused: no store issued it, or it was already claimed.
        /// </summary>
        public class InvalidIapReceiptException : Exception {
            public InvalidIapReceiptException() : base(InvalidIapReceipt) { }
        }
    }
}
