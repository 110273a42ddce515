/*
 * Grid for a data query saved in storage, found by Id and optionally narrowed by a CustomId.
 * DeclareColumns reads the saved SQL for Id and then runs the base column setup, so the query text
 * is not sent to the client. Only Id and CustomId go out through OnInitialSelect, and they come
 * back through the dictionary constructor.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Models.Admin.DataQueries
{
    public class DataQueryResultGrid : DataQueryResultCommon
    {
        public new const string PROFILE_NAME = @"Admin\DataQueryResultGrid";

        /// <summary>
        /// Each saved query keeps its own grid state under a name such as
        /// Admin\DataQueryResultGrid_7.
        /// </summary>
        private readonly IDataQueryService dataQueryService = DIContainerAccessor.Get<IDataQueryService>();

        public DataQueryResultGrid() : base(PROFILE_NAME) {}

        public DataQueryResultGrid(int id, int customId = 0) : base(PROFILE_NAME)
        {
            Id = id;
            CustomId = customId;
            Name = $"{PROFILE_NAME}_{Id}";
            AllowHighlight = true;

            DeclareColumns();
            LoadState();
        }

        public DataQueryResultGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            // Missing keys leave Id or CustomId at 0, and a value that is not an integer makes
            // int.Parse throw.
            if(additionalData.TryGetValue("Id", out var queryId))
                Id = int.Parse(queryId);
            if (additionalData.TryGetValue("CustomId", out var customId))
                CustomId = int.Parse(customId);
            Name = $"{PROFILE_NAME}_{Id}";
            AllowHighlight = true;

            DeclareColumns();
            LoadState();
        }
        
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["Id"] = Id.ToString();
            response.AdditionalParameters["CustomId"] = CustomId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new DataQueryResultSelectResponse(this);

            return new DataQueryResultSelectResponse(model, this);
        }

        public override void DeclareColumns()
        {
            // GetById must find a query for Id, because its SqlQuery is read directly.
            CustomQuery = dataQueryService.GetById(Id).SqlQuery;
            base.DeclareColumns();
        }

        /// <summary>
        /// Gets the init and cleaning wrapping from DataQueryGridSelectResponse.
        /// </summary>
        public class DataQueryResultSelectResponse : DataQueryGridSelectResponse
        {
            public DataQueryResultSelectResponse(DataQueryResultGrid grid) : base(grid) { }
            public DataQueryResultSelectResponse(CallbackModel model, DataQueryResultGrid grid) : base(model, grid) { }
        }
    }
}
