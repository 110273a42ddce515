/*
 * ConvertFilter turns a $filter string into a fully parenthesised T-SQL condition over bracketed
 * column names. It adds each literal to the given dictionary as @filter_n, and syntax it cannot
 * write throws ODataException, as ConvertOrderBy does for anything beyond names and directions.
 */
using Xunit;
using Mimerex.RestApi.Infrastructure.OData;
using Microsoft.OData;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// $filter and $orderby become T-SQL over the query's columns with the values as parameters.
/// </summary>
public class FilterTests
{
    [Fact]
    public void ComparisonsTakeTheirValuesAsParameters()
    {
        var prms = new Dictionary<string, object>();

        var sql = ODataFilterToSql.ConvertFilter("name eq 'O''Brien' and id gt 5 or id in (1,2)", prms);

        // Literals are numbered in order of appearance, the doubled quote arrives unescaped, and
        // IN gets one parameter per item.
        Assert.Equal("(([name] = @filter_0 AND [id] > @filter_1) OR [id] IN (@filter_2, @filter_3))", sql);
        Assert.Equal(new object[] { "O'Brien", 5, 1, 2 }, prms.Values.ToArray());
    }

    [Fact]
    public void NullAndBooleansAreWrittenAsSql()
    {
        // The existing entry stays the only one, which shows that null and booleans are written
        // inline and add no parameter.
        var prms = new Dictionary<string, object> { { "@coRequesterId", 7 } };

        var sql = ODataFilterToSql.ConvertFilter("removedDate eq null and solverId ne null and isAutomaticallyTranslated eq false", prms);

        Assert.Equal("(([removedDate] IS NULL AND [solverId] IS NOT NULL) AND [isAutomaticallyTranslated] = cast(0 as bit))", sql);
        Assert.Single(prms);
    }

    [Fact]
    public void ContainsMatchesWildcardsLiterally()
    {
        var prms = new Dictionary<string, object>();

        var sql = ODataFilterToSql.ConvertFilter("contains(tolower(name),'50%_[x')", prms);

        Assert.Equal("LOWER([name]) LIKE @filter_0", sql);
        // The LIKE value wraps the text in % and brackets %, _ and [ so that they match as plain
        // characters.
        Assert.Equal("%50[%][_][[]x%", prms["@filter_0"]);
    }

    [Theory]
    [InlineData("tags/any(t: t eq 'a')")]
    [InlineData("owner/name eq 'a'")]
    [InlineData("substringof('a', name)")]
    public void WhatCannotBeWrittenIsRefused(string filter)
    {
        Assert.Throws<ODataException>(() => ODataFilterToSql.ConvertFilter(filter, new Dictionary<string, object>()));
    }

    [Fact]
    public void OrderByTakesNamesOnly()
    {
        // A missing direction becomes ASC.
        Assert.Equal("[name] DESC, [id] ASC", ODataFilterToSql.ConvertOrderBy("name desc, id"));
        Assert.Throws<ODataException>(() => ODataFilterToSql.ConvertOrderBy("name; drop table tPerson"));
    }
}
