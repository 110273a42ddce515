/*
 * Record holding an OCR HTTP reply's status, body text and caller-supplied operation-location and
 * retry-after values.
 */
using System.Net;
using System.Net.Http;

namespace Mimerex.RestApi.Models.Common
{
    public record OcrResponse
    {
        public HttpStatusCode StatusCode { get; init; }
        public string Content { get; init; }
        public string OperationLocation { get; init; }
        public string RetryAfter { get; init; }

        public OcrResponse(HttpStatusCode statusCode, HttpContent content, string operationLocation = null, string retryAfter = null)
        {
            StatusCode = statusCode;
            // Blocks on .Result to read the body synchronously; null content leaves Content null.
            Content = content?.ReadAsStringAsync().Result;
            OperationLocation = operationLocation;
            RetryAfter = retryAfter;
        }
    }
}
