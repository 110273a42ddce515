/*
 * Hands out a brand-new HttpClient on every CreateClient call; nothing is cached or shared between
 * callers.
 */
using Mimerex.API.Common.Service.Interface;
using NLog;
using System.Net.Http;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    internal class HttpClientFactory : ServiceBase, IHttpClientFactory
    {
        public HttpClient CreateClient()
        {
            return new HttpClient();
        }
    }
}
