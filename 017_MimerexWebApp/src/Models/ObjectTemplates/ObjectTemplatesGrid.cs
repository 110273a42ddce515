using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Resources;
using ColumnIds = Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag;

namespace Mimerex.WebApp.Models.ObjectTemplates;

/// <summary>
/// Lists object templates. It reuses the inherited object grid, substitutes its own select response
/// and initial profile, and reports that total item counts are wanted.
/// </summary>
public class ObjectTemplatesGrid : ObjectsGrid
{
    public const string PROFILE_NAME = "Console\\CNodeListCtrl.State.Objects";
    private const string COLUMN_PREFIX = "K_";

    public override bool CountTotalItems => true;

    public ObjectTemplatesGrid() : base(PROFILE_NAME)
    {
        AllowHighlight = true;
        ProfileType = GridProfileType.AM;
        DeclareColumns();
        LoadState();
    }

    /// <summary>
    /// Only passes the name to the base. Unlike the parameterless constructor, it does not set the
    /// highlight, profile type, columns or state here.
    /// </summary>
    public ObjectTemplatesGrid(string name) : base(name)
    { }

    /// <summary>
    /// Chains to the parameterless constructor, then sets ProfileType again; the contents of
    /// additionalData are not read.
    /// </summary>
    public ObjectTemplatesGrid(Dictionary<string, string> additionalData) : this()
    {
        ProfileType = GridProfileType.AM;
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            return new ObjectTemplatesSelectResponse(this);
        }
        return new ObjectTemplatesSelectResponse(model, this);
    }

    public override string GetInitialProfileValue()
    {
        return Localization.AM_ObjectTemplatesGrid_StateString;
    }

    public class ObjectTemplatesSelectResponse : ObjectsSelectResponse
    {
        public ObjectTemplatesSelectResponse(ObjectTemplatesGrid grid) : base(grid)
        { }

        public ObjectTemplatesSelectResponse(CallbackModel model, ObjectTemplatesGrid grid) : base(model, grid)
        { }

        protected override void FormatQuery()
        {
            // The inherited query is built first, then an isTemplate parameter set to true is
            // added to the parameters the base has collected.
            base.FormatQuery();

            _whereParameters.Add("isTemplate", true, DbType.Boolean);
        }
    }
}
