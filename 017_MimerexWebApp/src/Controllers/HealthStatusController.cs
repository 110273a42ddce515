/*
 * Answers an anonymous health probe with 204 when a database query runs and, if a CustomApps web
 * service URL is configured, that service answers with a success status. Any exception from either
 * check is sent to Application Insights and the probe answers 500.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Microsoft.ApplicationInsights;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using static Mimerex.WebApp.Infrastructure.Custom.CustomAssembly;

namespace Mimerex.WebApp.Controllers
{
    public class HealthStatusController : Microsoft.AspNetCore.Mvc.Controller
    {
        TelemetryClient _telemetryClient;
        IHttpClientFactory _httpClientFactory;

        public HealthStatusController(TelemetryClient telemetryClient, IHttpClientFactory httpClientFactory)
        {
            _telemetryClient = telemetryClient;
            _httpClientFactory = httpClientFactory;
        }

        [AllowAnonymous]
        [AsyncTimeout(30000)]
        public async Task<ActionResult> Index(CancellationToken cancellationToken)
        {
            try
            {
                // The database is checked first; if it fails, the web service check is skipped.
                CheckDatabase();
                await CheckCustomApps(cancellationToken);
                return StatusCode(204);
            }
            catch (Exception ex)
            {
                _telemetryClient.TrackException(ex);
            }

            return StatusCode(500);
        }

        static void CheckDatabase()
        {
            using ScopeInfo scopeInfo = ConnectionScope.Get();
            // The rows are discarded; the check only needs the query to run without throwing on
            // the scoped connection and transaction.
            scopeInfo.Connection.Query("SELECT * FROM tDb", transaction: scopeInfo.Transaction);
        }

        async Task CheckCustomApps(CancellationToken cancellationToken)
        {
            string url = DbProperty.CustomAppsWebServiceUrl;

            // An empty URL means no such service is configured, and the check passes.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            using HttpClient client = _httpClientFactory.CreateClient("CustomAppsWebService");

            // Uses the named "CustomAppsWebService" client, and the request is cancelled along
            // with the action.
            HttpResponseMessage response = await client.GetAsync(new Uri(url), cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                // The message carries the service's response body; Index catches the exception and
                // tracks it.
                throw new Exception(
                    $"CustomApps WebService encountered error or is not available at '{url}'. " +
                    $"Check URL in 'CustomAppsWebService.Url' property in tProperty table and whether service is running. " +
                    $"Detailed error: {response.Content.ReadAsStringAsync().Result}");
            }
        }
    }
}
