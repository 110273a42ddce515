/*
 * Defines the advanced My Documents grid: which document columns appear, how rows sort by default
 * and which callback response answers select requests. Both public constructors chain to the
 * protected one. It runs after the MyDocumentsGrid base constructor, turns on views, marks the
 * profile as AM and then loads saved state. Row fetching comes from the inherited
 * MyDocumentsSelectResponse; the nested response class only pairs it with this grid type.
 */
using System.Data;
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.MyDocuments;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Builder;

namespace Mimerex.WebApp.Models
{
    public class MyDocumentsAdvancedGrid : MyDocumentsGrid
    {
        public const string PROFILE_NAME = "WebApp\\MyDocumentsAdvancedGrid";

        public MyDocumentsAdvancedGrid() : this(PROFILE_NAME)
        {
        }
        public MyDocumentsAdvancedGrid(Dictionary<string, string> additionalData) : this(PROFILE_NAME)
        {          
        }

        /// <summary>
        /// ShowViews and ProfileType are set before LoadState, so both are in place when saved
        /// state is loaded; subclasses calling this get the same setup.
        /// </summary>
        protected MyDocumentsAdvancedGrid(string name) : base(name)
        {
            ShowViews = true;
            ProfileType = GridProfileType.AM;
            LoadState();
        }

        public override string GetInitialProfileValue()
        {
            // Always starts from the localized default state string, without reading a stored
            // default profile.
            return Localization.MyDocumentsAdvancedGrid_DefaultState;
        }

        public override void DeclareColumns()
        {
            // Declares eight visible columns, each with a localized header, an id, a SQL type, an
            // optional cell view path and header flags; all are sortable and the dates align
            // right.
            AddDbColumn(Localization.Published, ColumnIds.Published, SqlDbType.DateTime, "~/Views/Shared/Grid/Cells/DateTimeCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.Document, ColumnIds.Document, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.SignMethod, ColumnIds.SignMethod, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.SignedDate, ColumnIds.SignDate, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.SignedBy, ColumnIds.SignedBy, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SignDocumentCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn(Localization.AssignmentDirection, ColumnIds.AssignmentDirection, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.EntrustedAssetForUse, ColumnIds.EntrustedAssetForUse, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.OtherEntrustedAsset, ColumnIds.OtherEntrustedAsset, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            
            // Data columns carry row values such as ids, node ids and the URL, without a header,
            // type or cell view of their own.
            AddDataColumn("Id");
            AddDataColumn("AMDocumentId", true);
            AddDataColumn("TransferConfirmTypeId");
            AddDataColumn("SummaryProtocol");
            AddDataColumn("lintSrcNodeId");
            AddDataColumn("lintDestNodeId");
            AddDataColumn("Url");
        }

        public override string DefaultSortExpression()
        {
            // Newest Published first; rows with equal dates are ordered further by
            // TransferConfirmTypeId and then AMDocumentId, both descending.
            return "Published DESC, TransferConfirmTypeId DESC, AMDocumentId DESC";
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model = null)
        {
            // A null model means a select built from the grid alone; otherwise the posted callback
            // model is passed on as well.
            if (model == null)
            {
                return new MyDocumentsAdvancedSelectResponse(this);
            }

            return new MyDocumentsAdvancedSelectResponse(model, this);
        }

        public override bool EmptyInitialSelect()
        {
            return true;   // forces load on every new page (e.g. on change design)
        }

        /// <summary>
        /// Adds nothing to MyDocumentsSelectResponse; its constructors only narrow the grid
        /// parameter to MyDocumentsAdvancedGrid.
        /// </summary>
        public class MyDocumentsAdvancedSelectResponse : MyDocumentsSelectResponse
        {
            public MyDocumentsAdvancedSelectResponse(MyDocumentsAdvancedGrid grid) : base(grid)
            {
            }

            public MyDocumentsAdvancedSelectResponse(CallbackModel model, MyDocumentsAdvancedGrid grid) : base(model, grid)
            {
            }
        }
    }
}
