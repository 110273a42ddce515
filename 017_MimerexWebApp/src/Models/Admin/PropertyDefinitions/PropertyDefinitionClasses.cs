/*
 * Builds the admin grid that lists the distinct classes of child nodes sitting under parent nodes
 * with no parent id and a fixed class id, limited to classes that ClassKind pairs with one kind.
 * PropertyDefinitionClasses only creates the grid from a kind id. The grid can also be rebuilt
 * from a string dictionary by reading back the "kindId" entry that OnInitialSelect writes into the
 * select response. Each constructor sets the kind id and the fixed settings, declares the columns
 * and then loads saved state. Rows come from the nested select response, whose FormatQuery reads
 * KindId from the owning grid and binds it as a query parameter.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions
{
    public class PropertyDefinitionClasses
    {
        public PropertyDefinitionClassesGrid Grid { get; set; }

        public PropertyDefinitionClasses(int kindId)
        {
            this.Grid = new PropertyDefinitionClassesGrid(kindId);
        }
    }

    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager")]
    public class PropertyDefinitionClassesGrid : WebGrid
    {
        public const string PROFILE_NAME = @"Admin\PropertyDefinitionClasses";

        public enum ColumnIds {
            cCheckBoxSelect,
            Name,
            IconId
        }

        public int KindId { get; private set; }

        public PropertyDefinitionClassesGrid(int kindId) : base(PROFILE_NAME)
        {
            KindId = kindId;
            ProfileType = GridProfileType.AM;

            AllowHighlight = true;

            // Columns are declared before LoadState runs, so saved state is loaded into a grid
            // that already has its columns.
            DeclareColumns();
            LoadState();
        }
        public PropertyDefinitionClassesGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            // The && short-circuits, so a missing key never reaches the indexer; {"kindId":"12"}
            // gives 12, while "abc" or no key gives 0.
            KindId = additionalData.ContainsKey("kindId") && int.TryParse(additionalData["kindId"], out int value) ? value : 0;
            ProfileType = GridProfileType.AM;
            AllowHighlight = true;
            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_PropertyDefinitionClasses_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Stores the kind id as text under "kindId", the same key the dictionary constructor
            // parses, so the two names must stay in step.
            response.AdditionalParameters["kindId"] = KindId.ToString();
        }

        /// <summary>
        /// A null model picks the one-argument response constructor; otherwise the model goes along
        /// with the grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {

            if (model != null)
            {
                return new PropertyDefinitionClassesSelectResponse(model, this);
            }
            else
            {
                return new PropertyDefinitionClassesSelectResponse(this);
            }
        }

        public override void DeclareColumns()
        {
            this.AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
            this.AddDbColumn<ColumnIds>(Localization.NodeKind, ColumnIds.Name, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // Extra data columns outside ColumnIds: IconId feeds the icon URL in
            // CustomViewParameters, and id carries the class id the query aliases as id.
            AddDataColumn("IconId", true, null, false);
            AddDataColumn("id", true, null, false);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "Name")
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();

                parameters.Add("text", rowData["Name"]);
                // The icon URL is added only for a non-null name; the (int?) cast turns a null
                // IconId into a null id instead of throwing.
                if (rowData["Name"] != null)
                {
                    parameters.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["IconId"], cacheKey = CacheParams.ObjectIcons.Value }));
                }
                parameters.Add("isGrayedOut", false);

                return parameters;
            }
            else
            {
                return base.CustomViewParameters(dbColumn, rowData);
            }
        }

        public override string DefaultSortExpression()
        {
            return "[Name] ASC";
        }

        public class PropertyDefinitionClassesSelectResponse : SelectCallbackResponse
        {
            public PropertyDefinitionClassesSelectResponse(PropertyDefinitionClassesGrid grid) : base(grid)
            {
            }

            public PropertyDefinitionClassesSelectResponse(CallbackModel model, PropertyDefinitionClassesGrid grid) : base(model, grid)
            {
            }

            protected override void FormatQuery()
            {
                // _grid is cast back to this grid type to reach KindId; both response constructors
                // accept only a PropertyDefinitionClassesGrid.
                int kindId = ((PropertyDefinitionClassesGrid)_grid).KindId;

                // Walks from the parent nodes through tblNodeParent to their children, names each
                // child's class from tblDict and keeps only classes paired with the kind; distinct
                // folds children that share class, name and icon into one row.
                _query =
                    @"
                        select distinct
		                    o.lintClassId as id,
		                    dc.txtText Name,
		                    o.lintIconId as IconId
	                    from tblNode p
	                    join tblNodeParent np on np.lintParentNodeId = p.intNodeId
	                    join tblNode o on o.intNodeId = np.lintNodeId
	                    join tblDict dc on dc.lintClassId = o.lintClassId
	                    join ClassKind ck on ck.ClassId = o.lintClassId and ck.KindId = @kindId
	                    WHERE p.lintParentId is null and p.lintClassId = 3";

                // Binds the kind id under the name the query text uses as @kindId.
                _whereParameters.Add("kindId", kindId);
            }
        }
    }
}
