/*
 * Grid for running query text given directly rather than loaded by id. Its constructors set
 * CustomQuery before DeclareColumns, which reads that text to find the columns. On the first
 * select, OnInitialSelect sends the query, protected by SecureHelper, and the id in the callback
 * parameters. The dictionary constructor reads them back to rebuild the same grid on later
 * callbacks.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid.Callbacks;

namespace Mimerex.WebApp.Models.Admin.DataQueries;

public class DataQueryExecuteGrid : DataQueryResultCommon
{
    public new const string   PROFILE_NAME = @"Admin\DataQueryExecuteGrid";

    public DataQueryExecuteGrid() : base(PROFILE_NAME) {}
    public DataQueryExecuteGrid(string query) : base(PROFILE_NAME)
    {
        CustomQuery        = query;
        AllowHighlight     = true;

        DeclareColumns();
        LoadDefaultState();
    }

    public DataQueryExecuteGrid(string query, int id) : base(PROFILE_NAME)
    {
        CustomQuery        = query;
        Id                 = id;
        AllowHighlight     = true;
        // Each id gets its own grid name, so saved states stay apart; for id 5 the name is
        // Admin\DataQueryExecuteGrid_5.
        Name               = $"{PROFILE_NAME}_{Id}";

        DeclareColumns();
        LoadDefaultState();
    }

    public DataQueryExecuteGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
    {
        if (additionalData.TryGetValue("Id", out var queryId))
            Id                 = int.Parse(queryId);
        if (additionalData.TryGetValue("Query", out var query))
            CustomQuery        = SecureHelper.UnprotectString(query);
        // If no Id came back, Id stays 0 and the name ends in _0; an Id that is not an integer
        // makes int.Parse throw.
        Name                   = $"{PROFILE_NAME}_{Id}";
        AllowHighlight         = true;

        DeclareColumns();
        LoadDefaultState();
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["Query"] = SecureHelper.ProtectString(CustomQuery);
        response.AdditionalParameters["Id"]    = Id.ToString();
    }
        
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
            return new DataQueryExecuteSelectResponse(this);

        return new DataQueryExecuteSelectResponse(model, this);
    }
        
    /// <summary>
    /// Derives from DataQueryResultCommonSelectResponse rather than DataQueryGridSelectResponse, so
    /// the init and cleaning sections are not added around what it builds.
    /// </summary>
    public class DataQuerySaveSelectResponse : DataQueryResultCommonSelectResponse
    {
        public DataQuerySaveSelectResponse(DataQueryExecuteGrid grid) : base(grid) { }
        public DataQuerySaveSelectResponse(CallbackModel model, DataQueryExecuteGrid grid) : base(model, grid) { }

        /// <summary>
        /// The query text and its parameters as a select would run them, built without running
        /// them (the saved query's column check).
        /// </summary>
        public void BuildQuery()
        {
            // A fresh set is needed before FormatQuery adds personId, localeId and customId to it.
            _whereParameters = new Dapper.DynamicParameters();
            FormatQuery();
        }

        public string Query => _query;

        public Dapper.DynamicParameters WhereParameters => _whereParameters;
    }   
    /// <summary>
    /// Goes through DataQueryGridSelectResponse, so the init and cleaning sections surround every
    /// select it runs.
    /// </summary>
    public class DataQueryExecuteSelectResponse : DataQueryGridSelectResponse
    {
        public DataQueryExecuteSelectResponse(DataQueryExecuteGrid grid) : base(grid) { }
        public DataQueryExecuteSelectResponse(CallbackModel model, DataQueryExecuteGrid grid) : base(model, grid) { }
    }
}
