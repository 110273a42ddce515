/*
 * Grid for object search results, which narrows the shared objects query by the searched text in
 * object names, property values or both. Search options arrive in the callbacks' additional data
 * and are written back on the first select, so later callbacks carry them again. The nested
 * response builds the extra WHERE clause, fetching matching object ids from a stored procedure for
 * a property search, and wraps the query with a temp table holding those ids. When searching,
 * users who are neither under node rights nor AM admins get hidden objects filtered out.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.WebGrid;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Resources;
using Dapper;
using System.Data;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.AM.Objects;

public class SearchObjectsGrid : ObjectsGrid
{
    public const string PROFILE_NAME = "AM_Objects_Search";

    private const string COLUMN_PREFIX = "K_";
    public override bool CountTotalItems => true;

    public string SearchedText { get; set; }

    public bool SearchInNames { get; set; }
    public bool SearchInProperties { get; set; }

    public SearchObjectsGrid() : base(PROFILE_NAME)
    {
        AllowHighlight = true;
        ProfileType = GridProfileType.AM;
        this.DeclareColumns();
        // Saved state is loaded after the columns are declared; this constructor also runs first
        // inside the dictionary constructor.
        this.LoadState();
    }

    /// <summary>
    /// Unlike the parameterless constructor, sets only the name: no columns, profile type,
    /// highlight or saved state.
    /// </summary>
    public SearchObjectsGrid(string name) : base(name)
    {
    }

    /// <summary>
    /// Runs the parameterless constructor first, then reads the options. Missing keys keep the
    /// defaults of null text and both flags false, and a flag value other than "true" or "false" in
    /// any case makes Boolean.Parse throw FormatException.
    /// </summary>
    public SearchObjectsGrid(Dictionary<string, string> additionalData) : this()
    {
        ProfileType = GridProfileType.AM;
        if (additionalData.TryGetValue("searchedText", out string searchedText))
        {
            SearchedText = searchedText;
        }

        if (additionalData.TryGetValue("searchInNames", out string searchInNames))
        {
            SearchInNames = Boolean.Parse(searchInNames);
        }

        if (additionalData.TryGetValue("searchInProperties", out string searchInProperties))
        {
            SearchInProperties = Boolean.Parse(searchInProperties);
        }
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // bool.ToString gives "True" or "False", which Boolean.Parse in the dictionary constructor
        // reads back.
        response.AdditionalParameters["searchedText"] = this.SearchedText;
        response.AdditionalParameters["searchInNames"] = this.SearchInNames.ToString();
        response.AdditionalParameters["searchInProperties"] = this.SearchInProperties.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model = null)
    {
        if (model == null)
        {
            return new SearchObjectsSelectResponse(this);
        }

        return new SearchObjectsSelectResponse(model, this);
    }

    public override string GetInitialProfileValue()
    {
        return Localization.AM_SearchObjectsTable_StateString;
    }

    public class SearchObjectsSelectResponse : ObjectsSelectResponse
    {
        private readonly SearchObjectsGrid searchGrid;
        private string foundIdsByPropertyValue;

        public SearchObjectsSelectResponse(SearchObjectsGrid grid) : base(grid)
        {
            this.searchGrid = grid;
        }

        public SearchObjectsSelectResponse(CallbackModel model, SearchObjectsGrid grid) : base(model, grid)
        {
            this.searchGrid = grid;
        }

        /// <summary>
        /// Apply additional filters on basic query.
        /// </summary>
        /// <returns></returns>
        protected override string GetAdditionalFilters()
        {
            string additionalFilters = string.Empty;
            if (this.searchGrid.SearchInNames)
            {
                // charindex under the CI_AI collation matches the text anywhere in the name,
                // ignoring case and accents, so "cafe" finds "Café".
                additionalFilters =
                    "(charindex(@searchedText collate Latin1_General_CI_AI, nc.txtName collate Latin1_General_CI_AI) > 0)";
                this._whereParameters.Add("searchedText", this.searchGrid.SearchedText, dbType: DbType.String);
            }

            if (this.searchGrid.SearchInProperties)
            {
                IEnumerable<int> objectIdsByPropertyValue =
                    GetObjectIdsByPropertyValue(this.searchGrid.SearchedText);
                // When no property values match, no property condition is added. A property-only
                // search then matches no objects.
                if (objectIdsByPropertyValue.Any())
                {
                    if (!string.IsNullOrEmpty(additionalFilters))
                    {
                        additionalFilters += " or ";
                    }

                    // The clause refers to a temp table that exists only after
                    // WrapQueryWithTempTable has wrapped the query; the found ids travel as one
                    // string parameter.
                    additionalFilters += "(nc.intNodeId in (select id from #foundIdsByPropertyValue))";
                    this.foundIdsByPropertyValue = StringLib.ArrayToString(objectIdsByPropertyValue);
                    this._whereParameters.Add("foundObjectIds", this.foundIdsByPropertyValue, dbType: DbType.String);
                }
                else if (string.IsNullOrEmpty(additionalFilters))
                {
                    additionalFilters = "1 = 0";
                }
            }

            if (this.searchGrid.SearchInNames || this.searchGrid.SearchInProperties)
            {
                // Example with both options, property matches found and neither rights nor admin:
                // where (nc.IsHidden = 0 and ((charindex(...) > 0) or (nc.intNodeId in (...)))).
                if (!this.usingRights && !this.isAmAdmin)
                {
                    if (!string.IsNullOrEmpty(additionalFilters))
                    {
                        additionalFilters = "nc.IsHidden = 0 and (" + additionalFilters + ")";
                    }
                    else
                    {
                        additionalFilters = "nc.IsHidden = 0";
                    }
                }
            }

            // With no option set this returns an empty string and adds no WHERE clause.
            return !string.IsNullOrEmpty(additionalFilters) ? "where (" + additionalFilters + ")" : string.Empty;
        }

        protected override void WrapQuery()
        {
            base.WrapQuery();
            this.WrapQueryWithTempTable();
        }

        protected override void WrapQueryForPossibleValues()
        {
            base.WrapQueryForPossibleValues();
            this.WrapQueryWithTempTable();
        }

        /// <summary>
        /// Wrap query with temp table - better query optimization.
        /// </summary>
        private void WrapQueryWithTempTable()
        {
            // Wraps only when GetAdditionalFilters has already stored found ids; without property
            // matches the query is left as is.
            if (!this.searchGrid.SearchInProperties || string.IsNullOrEmpty(this.foundIdsByPropertyValue))
            {
                return;
            }

            // The ids are loaded into a temp table with an int primary key before the query, and
            // the table is dropped after it; the ids are distinct, so the key holds.
            _query = @"
create table #foundIdsByPropertyValue (id int primary key)

insert into #foundIdsByPropertyValue
select id from dbo.ftCommaListToTableIds(@foundObjectIds)

" + this._query + @"

if object_id('tempdb..#foundIdsByPropertyValue') is not null
    drop table #foundIdsByPropertyValue
";
        }

        /// <summary>
        /// Get ids of objects which properties containg searched value.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private IEnumerable<int> GetObjectIdsByPropertyValue(string query)
        {
            // Hidden objects are included when node rights are on, and otherwise only for AM
            // admins.
            bool includeHidden = true;
            if (!this.usingRights)
            {
                includeHidden = this.isAmAdmin;
            }

            string spName = "exec Internal.spSearchObjectByPropertyValue @searchedText,@top,@personId,@includeHidden,@isAmAdmin,@haveAnyAmRole,@nodeRightsOn,0";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Up to 1,000,000 rows are requested, and only the distinct object ids are kept.
                return scope.Connection
                    .Query<AssetTileModel>(spName, new
                    {
                        searchedText = query,
                        top = 1000000,
                        personId = PersonPrincipal.CurrentPersonId,
                        includeHidden = includeHidden,
                        isAmAdmin = isAmAdmin,
                        haveAnyAmRole = haveAnyAmRole,
                        nodeRightsOn = usingRights,
                        filter = default(string)
                    }, transaction: scope.Transaction)
                    .Select(item => item.Id)
                    .Distinct();
            }
        }
    }
}
