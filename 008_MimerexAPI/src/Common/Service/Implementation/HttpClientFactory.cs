using Mimerex.API.Common.Service.Interface;
using NLog;
using System.Net.Http;

namespace Mimerex.API.Common.Service.Implementation
{
    /// <summary>
    /// Returns a new HttpClient on every call; the caller owns and disposes it.
    /// </summary>
    internal class HttpClientFactory : ServiceBase, IHttpClientFactory
    {
        public HttpClient CreateClient()
        {
            return new HttpClient();
        }
    }
}
