/*
 * Registers the OData web stack: controllers with a global CustomExceptionFilter, and OData query
 * features on two route prefixes, each with its own EDM model. It also adds QueryRouteConvention
 * for the query prefix, Newtonsoft JSON formatting, and controllers as services.
 */
using Mimerex.RestApi.Infrastructure.OData.CustomFilters;
using Mimerex.RestApi.Models;
using Mimerex.RestApi.Helpers;
using Mimerex.RestApi.Models.Query;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Routing.Conventions;
using Microsoft.AspNetCore.OData.Routing.Template;
using Microsoft.Extensions.Configuration;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Newtonsoft.Json;

namespace Mimerex.RestApi.Infrastructure.OData
{
    public static class ODataHelpers
    {
        public const string RoutePrefix = "v1";
        public const string QueryRoutePrefix = "v1/query";

        /// <summary>
        /// Must run on the builder before Build. QueryRoutePrefix has to equal the prefix constant
        /// in QueryRouteConvention, because that convention compares the route prefix literally.
        /// </summary>
        public static void SetUpOData(this WebApplicationBuilder builder)
        {
            builder.Services
                .AddControllers(opts => { opts.Filters.Add<CustomExceptionFilter>(); })
                .AddOData(opts => opts
                    .EnableQueryFeatures()
                    .AddRouteComponents(RoutePrefix, EnterpriseApiEdmModel.Get())
                    .AddRouteComponents(QueryRoutePrefix, QueryEdmModel.Get())
                    .Conventions.Add(new QueryRouteConvention())
                ).AddNewtonsoftJson()
                .AddControllersAsServices();
        }
    }
}
