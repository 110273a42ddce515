/*
 * Base grid for showing the rows of a custom SQL data query, whose columns are known only once the
 * query is inspected. DeclareColumns asks IDataQueryService for those columns, adds a grid column
 * for each and picks a key column from names ending in an id; without one it adds a row number.
 * The select responses take the query section of CustomQuery and add personId, localeId and
 * customId parameters. DataQueryGridSelectResponse also surrounds the wrapped query with the init
 * and cleaning sections. Subclasses set Id, CustomId and CustomQuery before the base
 * DeclareColumns runs.
 */
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Microsoft.Extensions.Logging;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using ColumnDefinition = Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Models.Admin.DataQueries;

public class DataQueryResultCommon : WebGrid
{
    public const string     PROFILE_NAME 	      = @"";

    /// <summary>
    /// Which kind of record the key column refers to; DeclareColumns sets it from the first column
    /// whose name ends in a known id suffix.
    /// </summary>
    public enum GridKeyType
    {
        None,
        Person,
        Ticket,
        Node,
        SoftwareLicense,
        Product
    }

    private readonly IDataQueryService dataQueryService = DIContainerAccessor.Get<IDataQueryService>();

    public string           CustomQuery        { get; set; }
    public int              CustomId           { get; set; }
    public int              Id                 { get; set; }
    public GridKeyType      KeyType            { get; set; }
    /// <summary>
    /// Caches the ShowItemsInTotal lookup, so the store is read at most once per grid instance.
    /// </summary>
    private bool?           _countTotalItems;

    public override bool CountTotalItems
    {
        get
        {
            // A grid without a saved query id, such as one built only from query text, never
            // counts totals.
            if (Id == 0) return  false;
            if (_countTotalItems.HasValue) return _countTotalItems.Value;

            var dataQuery = dataQueryService.GetById(Id);
            // A saved query that can no longer be found counts totals by default.
            _countTotalItems = dataQuery == null || dataQuery.ShowItemsInTotal;
            return _countTotalItems.Value;
        }
    }

    public DataQueryResultCommon() : base(PROFILE_NAME) {}
    public DataQueryResultCommon(string PROFILE_NAME) : base(PROFILE_NAME) {}

    public DataQueryResultCommon(Dictionary<string, string> additionalData):base(PROFILE_NAME)
    {
        AllowHighlight     = true;
        AllowClickToUrl    = true;

        DeclareColumns();
        LoadDefaultState();
    }

    public override bool EmptyInitialSelect()                   { return true;}
    
    /// <summary>
    /// A stored default profile wins; only without one is a state string composed from the declared
    /// columns.
    /// </summary>
    public override string GetInitialProfileValue()
    {
        var defaultState = LoadDefaultStateFromDefaultProfile();

        if (!string.IsNullOrEmpty(defaultState))
            return defaultState;

        return dataQueryService.ComposeStateString(ColumnString());
    }

    public override Dictionary<string, Object> CustomViewParameters(string dbColumn, IDictionary<string, Object> rowData)
    {
        // Any column whose name ends in url, in any case, gets link data that opens in a new tab.
        // showLink is false when the value is null or is not an absolute URI.
        if (dbColumn.ToLower().EndsWith("url"))
        {
            var value = rowData[dbColumn]?.ToString();

            return new Dictionary<string, Object>
            {
                { "text", value },
                { "url", value },
                { "openNewTab", true },
                { "showLink", Uri.TryCreate(value, UriKind.Absolute, out _) }
            };
        }

        return base.CustomViewParameters(dbColumn, rowData);
    }

    /// <summary>
    /// Writes one Column element per declared column. A string column at index 2 gives &lt;Column
    /// ColumnId="2" Visible="1" Width="200"/&gt;, and any other type gets width 100.
    /// </summary>
    private string ColumnString()
    {
        var stringBuilder = new StringBuilder();

        foreach (var column in Columns)
        {
            var width = column.DbType == DbType.String ? 200 : 100;
            stringBuilder.Append($"<Column ColumnId=\"{column.Index}\" Visible=\"1\" Width=\"{width}\"/>");
        }

        return  stringBuilder.ToString();
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // The query text goes out in the callback parameters only after SecureHelper has protected
        // it.
        response.AdditionalParameters["Query"] = SecureHelper.ProtectString(CustomQuery);
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
            return new DataQueryResultCommonSelectResponse(this);

        return new DataQueryResultCommonSelectResponse(model, this);
    }

    public override void DeclareColumns()
    {
        // Queries with Id 0 are inspected on every call. Saved ones are cached per Id with a
        // lifetime argument of 60, and a cached column list is reused until that entry expires.
        IEnumerable<ColumnTypes> queryColumns = [];

        if (Id == 0)
            queryColumns = dataQueryService.GetDataQueryColumns(CustomQuery, CustomId);
        else
            queryColumns = CacheUtil.GetOrCreateCachedItem(
                CacheIdUtils.DataQueryColumns(Id),
                ()=> dataQueryService.GetDataQueryColumns(CustomQuery, CustomId),
                60
            );                

        // Only the first failing column's message is thrown. A blank column name is also rejected,
        // with its Order put into the localized message.
        if (queryColumns.Any(x=> x.HasError))
            throw new InvalidExpressionException(queryColumns.FirstOrDefault(x => x.HasError)?.ErrorMessage);

        foreach (var tempColumn in queryColumns)
        {
            if (string.IsNullOrWhiteSpace(tempColumn.Name)) 
                throw new InvalidExpressionException(string.Format(Localization.NoColumnNameWasSpecified, tempColumn.Order));
                
            ColumnDefinition column = null;
            // The url test lowercases the name, while the id-suffix tests below are
            // case-sensitive.
            if (tempColumn.Name.ToLower().EndsWith("url"))
                column = AddColumn(tempColumn.Name, tempColumn.Name, tempColumn.DbType, "~/Views/Shared/Grid/Cells/LinkCell.cshtml",
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, modifyColName: true);
            else
                column = AddColumn(tempColumn.Name, tempColumn.Name, tempColumn.DbType,
                    flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, modifyColName: true);

            // Order becomes the column index, which ColumnString writes out as ColumnId.
            column.Index = tempColumn.Order;

            // Only the first column ending in PersonId, TicketId, NodeId, LicenseId or ProductId
            // becomes the key, because KeyType is no longer None after it. For columns
            // OwnerPersonId and then TicketId, the key is OwnerPersonId with KeyType Person.
            if (KeyType == GridKeyType.None)
            {
                if (tempColumn.Name.EndsWith("PersonId") || 
                    tempColumn.Name.EndsWith("TicketId") ||
                    tempColumn.Name.EndsWith("NodeId") ||
                    tempColumn.Name.EndsWith("LicenseId") || 
                    tempColumn.Name.EndsWith("ProductId")  
                    )
                {
                    column.Index        = tempColumn.Order;
                    column.Flags       |= ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetch;

                    KeyColumn           = column;
                        
                    if (tempColumn.Name.EndsWith("PersonId"))
                        KeyType         = GridKeyType.Person;
                    if (tempColumn.Name.EndsWith("TicketId"))
                        KeyType         = GridKeyType.Ticket;
                    if (tempColumn.Name.EndsWith("NodeId"))
                        KeyType         = GridKeyType.Node;
                    if (tempColumn.Name.EndsWith("LicenseId"))
                        KeyType         = GridKeyType.SoftwareLicense;
                    if (tempColumn.Name.EndsWith("ProductId"))
                        KeyType         = GridKeyType.Product;
                }
            }
        }

        if (KeyType == GridKeyType.None)
        {
            // Without a key column, each row gets a generated id. If the first column is Name, the
            // expression is ROW_NUMBER() OVER (ORDER BY [Name] ASC).
            var dataColumn = AddDataColumn("GenericTempId");
            dataColumn.Expression = "ROW_NUMBER() OVER (ORDER BY " + DefaultSortExpression() + " ASC)";
            dataColumn.KeyInDefaultSort = false;
        }
    }

    public override string DefaultSortExpression()
    {
        // Sorts by the first declared column in brackets, so a name with spaces such as Logged
        // date becomes [Logged date].
        return "[" + Columns?.FirstOrDefault()?.DisplayDbColumn + "]";
    }
        
    public class DataQueryResultCommonSelectResponse : SelectCallbackResponse
    {
        /// <summary>
        /// Both sections are taken from CustomQuery once, in the constructor, and reused by each
        /// wrap.
        /// </summary>
        protected string        initSection        = String.Empty;
        protected string        cleaningSection    = String.Empty;
        protected IDataQueryService dataQueryService = DIContainerAccessor.Get<IDataQueryService>();

        public DataQueryResultCommonSelectResponse(DataQueryResultCommon grid) : base(grid) 
        {
            initSection = dataQueryService.ExtractInitSection(grid.CustomQuery);
            cleaningSection = dataQueryService.ExtractCleaningSection(grid.CustomQuery);
        }

        public DataQueryResultCommonSelectResponse(CallbackModel model, DataQueryResultCommon grid) : base(model, grid) 
        {
            initSection = dataQueryService.ExtractInitSection(grid.CustomQuery);
            cleaningSection = dataQueryService.ExtractCleaningSection(grid.CustomQuery);
        }

        protected override void FormatQuery()
        {            
            var grid        = (DataQueryResultCommon)_grid;
            // Only the query section goes into _query. The parameters added below let that SQL
            // refer to @personId, @localeId and @customId.
            var query       = dataQueryService.ExtractQuerySection(((DataQueryResultCommon)_grid).CustomQuery);

            _query = @$"
             {query}
            ";

            _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId);

            _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId());

            _whereParameters.Add("customId", grid.CustomId);
        }
    }
        
    public class DataQueryGridSelectResponse : DataQueryResultCommonSelectResponse
    {
        public DataQueryGridSelectResponse(DataQueryResultCommon grid) : base(grid) 
        {
        }
        public DataQueryGridSelectResponse(CallbackModel model, DataQueryResultCommon grid) : base(model, grid) 
        {
        }

        /// <summary>
        /// The init section goes before the wrapped query and the cleaning section after it, in the
        /// same SQL text, both here and in the possible-values select below.
        /// </summary>
        protected override void WrapQuery()
        {
            base.WrapQuery();

            _query = @$"
                {initSection}
                {_query}
                {cleaningSection}
            ";
        }

        protected override void WrapQueryForPossibleValues()
        {
            base.WrapQueryForPossibleValues();

            _query = @$"
                {initSection}
                {_query}
                {cleaningSection}
            ";
        }
    }
}
