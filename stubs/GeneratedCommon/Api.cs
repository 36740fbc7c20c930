// A replacement for the maker's common library (GeneratedCommon), written from this library's
// calls: the HTTP client's exception.
using System;

namespace GeneratedCommon.Api
{
    public enum HttpClientExceptionType
    {
        ResponseFormatException,
        TimeoutException
    }

    public class HttpClientException : Exception
    {
        public HttpClientException(string message, string url, HttpClientExceptionType type, Exception innerException, bool canRetry)
            : base(message, innerException)
        {
            Url = url;
            Type = type;
            CanRetry = canRetry;
        }

        public string Url { get; }
        public HttpClientExceptionType Type { get; }

        /// <summary>
        /// Whether a retry may help, as when no server answered.
        /// </summary>
        public bool CanRetry { get; }
    }
}
