/*
 * Builds the EDM model for the query route by registering get functions from QueryController over
 * QueryModelBase types. ODataHelpers attaches this model to the "v1/query" prefix.
 */
using System.Diagnostics.CodeAnalysis;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Helpers;
using Mimerex.RestApi.Models.Query;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;

namespace Mimerex.RestApi.Infrastructure.OData
{
    public class QueryEdmModel
    {
        [SuppressMessage("ReSharper", "RedundantAssignment")]
        internal static IEdmModel Get()
        {
            var edmModelBuilder = new ODataConventionModelBuilder();

            edmModelBuilder.RegisterGetFunctionsFromController<QueryModelBase>(typeof(QueryController));

            return edmModelBuilder.GetEdmModel();
        }
    }
}
