/*
 * Adds middleware that replaces the OData base address for query-route requests carrying the
 * reports header. Links the response generates then point at the reports address. The address
 * comes from "ODataReportsBaseAddress" configuration, with a built-in default when that is empty,
 * and is read once at startup.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.Extensions.Configuration;

namespace Mimerex.RestApi.Infrastructure.OData;

public static class ODataReportsBaseAddressMiddleware
{
    private const string ReportsHeaderName = "X-Mimerex-Reports";
    private const string DefaultBaseAddress = "https://reports.example/v1/query";

    public static IApplicationBuilder UseODataReportsBaseAddress(this IApplicationBuilder app, IConfiguration configuration)
    {
        var baseAddressFromConfig = configuration["ODataReportsBaseAddress"];
        var odataReportsBaseAddress = string.IsNullOrEmpty(baseAddressFromConfig)
            ? DefaultBaseAddress
            : baseAddressFromConfig;

        return app.Use(async (context, next) =>
            {
                // Only the header's presence matters, not its value. The case-insensitive segment
                // match accepts "/v1/query/..." but not "/v1/queryX".
                if (context.Request.Path.StartsWithSegments("/" + ODataHelpers.QueryRoutePrefix, StringComparison.OrdinalIgnoreCase)
                    && context.Request.Headers.ContainsKey(ReportsHeaderName))
                {
                    context.ODataFeature().BaseAddress = odataReportsBaseAddress;
                }

                await next();
            }
        );
    }
}
