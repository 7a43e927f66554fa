/*
 * Sits in an HTTP handler chain. It forwards each request to the inner handler through an invoker
 * and writes a debug log line before sending and another after the response arrives.
 */
using IxsaZo.Logging;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxsaZo
{
    public class LoggingHttpMessageHandler : HttpMessageHandler
    {
        private readonly HttpMessageInvoker invoker;
        private readonly Logger logger;

        public LoggingHttpMessageHandler(HttpMessageHandler innerHandler, Logger logger)
        {
            // The invoker built here disposes the inner handler when it is disposed itself, so
            // this handler takes ownership of innerHandler.
            invoker = new HttpMessageInvoker(innerHandler);
            this.logger = logger;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                invoker.Dispose();
            }
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            logger.Debug("HTTP Request: {0} {1}", request.Method, request.RequestUri);

            var response = await invoker.SendAsync(request, cancellationToken);

            // For a failed response the body is also read as text into the log line; a successful
            // response logs an empty last field.
            logger.Debug("HTTP Response: {0} {1} {2} {3} {4}",
                request.Method, request.RequestUri, (int) response.StatusCode, response.StatusCode,
                response.IsSuccessStatusCode ? string.Empty : await response.Content.ReadAsStringAsync());

            return response;
        }
    }
}
