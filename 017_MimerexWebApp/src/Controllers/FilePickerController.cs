/*
 * Gives the signed-in browser access tokens for SharePoint and Microsoft Graph through the
 * on-behalf-of flow. GetUserToken fetches the current person's token for this app's own scope.
 * That token is the user assertion the AzureADHelper app exchanges for a token on the target
 * resource. GetSharepointAccessData accepts only the tenant's root site URL or its personal "-my"
 * variant as the resource. GetSharepointUrlAsync reads that root URL from Graph's sites/root and
 * caches it. Failures come back as empty strings, not as errors.
 */
using Mimerex.API.Common;
using Mimerex.API.Context;
using Mimerex.API.Internal;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using static Mimerex.API.Context.IWebServiceAuthenticationProvider;

namespace Mimerex.WebApp.Controllers
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class FilePickerController : Infrastructure.Controller
    {
        /// <summary>
        /// Each Graph lookup creates its own client from this factory and disposes it when the
        /// lookup ends.
        /// </summary>
        private IHttpClientFactory _httpClientFactory;

        public FilePickerController(IHttpClientFactory httpClientFactory)
            : base("", Models.AppIds.SD)
        {
            this._httpClientFactory = httpClientFactory;
        }

        [HttpGet]
        [Authorize]
        public async Task<JsonResult> GetSharepointAccessData(string resource)
        {
            try
            {
                string userToken = GetUserToken();
                // With no user token there is nothing to exchange, so the action returns null
                // instead of a JSON body.
                if (string.IsNullOrEmpty(userToken))
                {
                    return null;
                }

                string siteUrl = await GetSharepointUrlAsync();
                //All sharepoint people sites have username part suffix with '-my' so we should compare it also to that suffixed version
                string siteUrlPersonSuffixed = siteUrl.Replace(".sharepoint", "-my.sharepoint");

                // Any other resource is replaced by the root site URL, so a token is only ever
                // requested for one of these two sites. The returned siteUrl is always the root
                // URL, even when the personal variant was asked for.
                if (resource != siteUrl && resource != siteUrlPersonSuffixed)
                {
                    resource = siteUrl;
                }

                // The ".default" scope asks for the permissions configured for this app on that
                // resource.
                string[] scopes = new string[] { $"{resource}/.default" };

                // Make the auth request on behalf of the user
                AuthenticationResult result = await AzureADHelper.GetApp(ApplicationType.Default).AcquireTokenOnBehalfOf(scopes, new UserAssertion(userToken)).ExecuteAsync();
                return Json(new { accessToken = result.AccessToken, siteUrl });
            }
            catch
            {
                // Any failure, including a failed token exchange, returns the same JSON shape with
                // empty values.
                return Json(new { accessToken = string.Empty, siteUrl = string.Empty });
            }
        }

        [HttpGet]
        [Authorize]
        public string GetGraphApiToken()
        {
            try
            {
                // Returns the raw access token string, or an empty string when there is no user
                // token or the exchange throws.
                return GetGraphApiToken(GetUserToken());
            }
            catch
            {
                return string.Empty;
            }
        }

        private async Task<string> GetSharepointUrlAsync()
        {
            try
            {
                // The key has no user part, so a cached URL is shared by every request.
                string cacheKey = "WebApp.SharepointUrl";
                
                if (CacheUtil.TryGetFromCache(cacheKey, out string cachedSharepointUrl))
                {
                    return cachedSharepointUrl;
                }

                string authToken = GetGraphApiToken(GetUserToken());
                using var httpClient = _httpClientFactory.CreateClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", authToken);
                var response = await httpClient.GetAsync("https://graph.microsoft.com/v1.0/sites/root");
                // JObject.Parse throws on a body that isn't a JSON object; the catch below turns
                // that into an empty string.
                var resultObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                if (resultObject == null)
                {
                    System.Diagnostics.Trace.TraceWarning("No data returned when getting sharepoint URL");
                    return string.Empty;
                }
                else if (resultObject.ContainsKey("error"))
                {
                    System.Diagnostics.Trace.TraceWarning($"Error returned when getting sharepoint URL: {(resultObject["error"]).ToString()}");
                    return string.Empty;
                }

                // A missing "webUrl" throws here and ends in the catch, so nothing is cached.
                var sharepointUrl = resultObject["webUrl"].ToObject<string>();
                // Only a successful lookup is cached; every empty result above is retried on the
                // next call.
                CacheUtil.UpdateOrCreateItem(cacheKey, sharepointUrl, 5);
                return sharepointUrl;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Exchanges the user token for a Graph token and blocks until the exchange finishes; an
        /// empty user token returns an empty string without any call.
        /// </summary>
        private static string GetGraphApiToken(string userToken)
        {
            if (string.IsNullOrEmpty(userToken))
            {
                return string.Empty;
            }

            string[] scopes = new string[] { "https://graph.microsoft.com/.default" };

            // Make the auth request on behalf of the user
            AuthenticationResult result = AzureADHelper.GetApp(ApplicationType.Default).AcquireTokenOnBehalfOf(scopes, new UserAssertion(userToken)).ExecuteAsync().Result;
            return result.AccessToken;
        }

        private static string GetUserToken()
        {
            // The scope is this app's client id followed by "/.default". UserToken.GetToken looks
            // up the current person's token for it.
            string handlerAppScope = AzureADHelper.GetClientId()+"/.default";
            return UserToken.GetToken(PersonPrincipal.CurrentPersonId, handlerAppScope);
        }
    }
}
