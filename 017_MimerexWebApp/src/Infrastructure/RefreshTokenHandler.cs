/*
 * Passes every request on unchanged and inspects successful responses from a path ending in
 * /oauth2/v2.0/token. When the JSON body is an object with a refresh_token property, the handler
 * passes that value as a string to a callback given at construction. The response itself is always
 * returned to the caller as received.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;


namespace Mimerex.WebApp.Infrastructure
{
    public class RefreshTokenHandler : DelegatingHandler
    {
        private Action<string> OnProcessRefreshToken
        {
            get;
            set;
        }
        /// <summary>
        /// Without an explicit inner handler, requests go out through a new HttpClientHandler.
        /// </summary>
        public RefreshTokenHandler(Action<string> processRefreshToken) : this(new HttpClientHandler(), processRefreshToken) { }
        public RefreshTokenHandler(HttpMessageHandler innerHandler, Action<string> processRefreshToken) : base()
        {
            this.InnerHandler = innerHandler;
            this.OnProcessRefreshToken = processRefreshToken;
        }
        protected async override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The request is sent first and inspection happens only afterwards, so failed or
            // non-token responses are returned untouched.
            var response = await base.SendAsync(request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                if (response.RequestMessage.RequestUri.AbsolutePath.EndsWith("/oauth2/v2.0/token"))
                {
                    string responseContent;
                    responseContent = await response.Content.ReadAsStringAsync(cancellationToken);

                    if (!string.IsNullOrEmpty(responseContent))
                    {
                        // A body that parses to something other than an object, such as an array,
                        // becomes null through the cast and is skipped; malformed JSON throws from
                        // DeserializeObject.
                        JObject responseContentObject = JsonConvert.DeserializeObject(responseContent) as JObject;
                        if (responseContentObject != null && responseContentObject.TryGetValue("refresh_token", out JToken refreshTokenValue))
                        {
                            // The callback runs synchronously before the response is returned to
                            // the caller.
                            this.OnProcessRefreshToken(refreshTokenValue.ToString());
                        }
                    }
                }
            }

            return response;
        }
    }
}
