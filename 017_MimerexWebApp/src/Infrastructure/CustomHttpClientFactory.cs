/*
 * Supplies MSAL with HttpClient instances, built over an injected message handler when one is
 * given so every request MSAL makes passes through it.
 */
using Microsoft.Identity.Client;
using System.Net.Http;

namespace Mimerex.WebApp.Infrastructure
{
    public class CustomHttpClientFactory : IMsalHttpClientFactory
    {
        HttpMessageHandler MessageHandler { get; set; }

        public CustomHttpClientFactory(HttpMessageHandler messageHandler)
        {
            this.MessageHandler = messageHandler;
        }

        public HttpClient GetHttpClient()
        {
            // A null handler falls back to a plain HttpClient, so the factory works without custom
            // handling.
            if (this.MessageHandler == null)
            {
                return new HttpClient();
            }

            return new HttpClient(MessageHandler);
        }
    }
}
