/*
 * Shows the child objects of one parent object, reusing the ObjectsGrid columns and query. The
 * parent id comes either from the int constructor or from the "objectId" entry of additional data.
 * OnInitialSelect writes that id into the response's additional parameters. The select response
 * runs the base query setup and then adds the objectId parameter. Total item counting is turned
 * off for this grid.
 */
using System;
using System.Collections.Generic;
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;

namespace Mimerex.WebApp.Models.Objects;

public class ChildObjectsGrid : ObjectsGrid
{
    public const string PROFILE_NAME = "Console\\CNodeListCtrl.State.Objects";
    /// <summary>
    /// A missing or non-numeric "objectId" in additional data leaves this at 0.
    /// </summary>
    public int ObjectId { get; private set; }
    public override bool CountTotalItems => false;

    public ChildObjectsGrid() : base(PROFILE_NAME)
    {
        // The optimize-for-unknown setting is read from a database setting, not fixed here.
        OptimizeForUnknown = API.Common.DbProperty.OptimizeGrids;
        AllowHighlight = true;
        ProfileType = GridProfileType.AM;
        AllowClickToUrl = true;

        DeclareColumns();
        LoadState();
    }

    public ChildObjectsGrid(int objectId) : this()
    {
        ObjectId = objectId;
    }

    public ChildObjectsGrid(Dictionary<string, string> additionalData) : this()
    {
        ObjectId = additionalData.ContainsKey("objectId") && int.TryParse(additionalData["objectId"], out int objectId) ? objectId : 0;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // Stored under the same "objectId" key that the dictionary constructor reads, as text.
        response.AdditionalParameters["objectId"] = ObjectId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            return new ChildObjectsSelectResponse(this);
        }
        else
        {
            return new ChildObjectsSelectResponse(model, this);
        }
    }
    
    public override string GetInitialProfileValue()
    {
        return Resources.Localization.AM_ChildObjectsTable_StateString;
    }
    
    public class ChildObjectsSelectResponse : ObjectsGrid.ObjectsSelectResponse
    {
        public ChildObjectsSelectResponse(ChildObjectsGrid grid) : base(grid) {}
        public ChildObjectsSelectResponse(CallbackModel model, ChildObjectsGrid grid) : base(model, grid) {}

        /// <summary>
        /// The base query and its parameters are set up first, and objectId is then added from the
        /// owning grid.
        /// </summary>
        protected override void FormatQuery()
        {
            base.FormatQuery();
            _whereParameters.Add("objectId", ((ChildObjectsGrid)_grid).ObjectId);
        }
    }
}
