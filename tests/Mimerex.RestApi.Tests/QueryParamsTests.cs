/*
 * Builds ODataQueryOptions over a one-set UserBase model from a bare query string. It then checks
 * what ToQueryParams makes of them: the SQL filter text and its parameters, the ordering, the
 * count flag and the row limit.
 */
using Xunit;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.OData.ModelBuilder;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// A request's OData options read into the query parameters the repositories put into SQL.
/// </summary>
public class QueryParamsTests
{
    /// <summary>
    /// The query context has no OData path, so only the model and the entity type steer parsing.
    /// </summary>
    private static ODataQueryOptions Options(string query)
    {
        var builder = new ODataConventionModelBuilder();
        builder.EntitySet<UserBase>("UserBase");
        var model = builder.GetEdmModel();
        var context = new DefaultHttpContext();
        context.Request.Method = "GET";
        context.Request.Scheme = "http";
        context.Request.Host = new HostString("127.0.0.1");
        context.Request.Path = "/v1/UserBase";
        context.Request.QueryString = new QueryString(query);
        return new ODataQueryOptions(new ODataQueryContext(model, typeof(UserBase), null), context.Request);
    }

    [Fact]
    public void CustomFiltersRewriteBeforeTheFilterBecomesSql()
    {
        // The any() over coRequesters becomes a plain column test, and its value is also kept
        // under @coRequesterId beside the numbered filter parameters.
        var prms = Options("?$filter=coRequesters/any(r:r/id eq 7) and Name eq 'x'&$orderby=Name desc&$count=true").ToQueryParams();

        Assert.Equal("([coRequesterId] = @filter_0 AND [Name] = @filter_1)", prms.SqlFilter.Sql);
        Assert.Equal(7, prms.SqlFilter.Params["@coRequesterId"]);
        Assert.Equal("[Name] DESC", prms.OrderBy);
        Assert.True(prms.Count);
    }

    [Fact]
    public void TopIsCappedByTheActionsLimit()
    {
        // A limit from the action wins over a larger $top; with no limit the $top stands; with no
        // $top the default limit applies.
        Assert.Equal(50, Options("?$top=500").ToQueryParams(resultLimit: 50).Top);
        Assert.Equal(500, Options("?$top=500").ToQueryParams(resultLimit: null).Top);
        Assert.Equal(ODataQueryOptionsExtension.DefaultResultLimit, Options("").ToQueryParams().Top);
    }

    [Fact]
    public void NoFilterLeavesTheConditionEmptyAndTheOrderNeutral()
    {
        // retrieveAll with no $top gives int.MaxValue - 1 as the top, with no SQL condition and
        // the default order.
        var prms = Options("").ToQueryParams(retrieveAll: true);

        Assert.Null(prms.SqlFilter);
        Assert.Equal(QueryParams.DefaultOrderBy, prms.OrderBy);
        Assert.Equal(int.MaxValue - 1, prms.Top);
    }
}
