/*
 * Backs the admin page for object icons. AMIconModel loads one icon through IIconService and turns
 * it into an edit view model, falling back to a default SVG file under the web root when no image
 * bytes are stored. AMIconsGrid declares checkbox, name, icon, system and in-use columns over its
 * SQL query. For the Icon cell it builds, per row, a URL to the Object controller's Icon action
 * from the row id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;

namespace Mimerex.WebApp.Models.Admin.AMIcons
{
    public class AMIconModel : Mimerex.API.Common.Model.Database.tblIcon
    {
        public AMIconModel() : base()
        {
        }

        /// <summary>
        /// Requires GetById to return an icon for id, since a null result would throw on reading
        /// Svg. Only the id, the SVG bytes and the description are copied onto the base table
        /// fields.
        /// </summary>
        public AMIconModel(IIconService iconService, int id) : base()
        {
            var icon = iconService.GetById(id);

            intIconId = id;
            Svg = icon.Svg;
            txtDesc = icon.txtDesc;
        }

        /// <summary>
        /// Stored Svg bytes are passed on as Base64. When Svg is null the default icon file is read
        /// instead, so webRootPath must be the folder that holds img/defaultObjectIcon.svg.
        /// </summary>
        public AMIconEditViewModel GetViewModel(string webRootPath)
        {
            return new AMIconEditViewModel()
            {
                SVG = Svg != null ? Convert.ToBase64String(Svg) : AMIconModel.GetDefaultSVGIcon(webRootPath),
                Id = intIconId,
                Name = txtDesc,
            };
        }

        public static string GetDefaultSVGIcon(string webRootPath)
        {
            // File.ReadAllBytes throws if the file is missing, and the file is read again on every
            // call.
            var defaultSVG = File.ReadAllBytes(Path.Combine(webRootPath, "img", "defaultObjectIcon.svg"));
            return Convert.ToBase64String(defaultSVG);
        }
    }

    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager")]
    public class AMIconsGrid : WebGrid
    {
        public enum ColumnIds
        {
            cCheckBoxSelect,
            Name,
            Icon,
            Empty,
            System,
            IsUsed,
        }

        public const string PROFILE_NAME = "Admin\\AMIconsGrid";
        public override bool CountTotalItems => true;

        public AMIconsGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so columns and saved state are set up the same
        /// way.
        /// </summary>
        public AMIconsGrid(Dictionary<string, string> additionalData) : this()
        {
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_AMIcons_StateString;
        }

        /// <summary>
        /// A null callback model yields a response built from the grid alone; otherwise the model
        /// is passed along with the grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model != null)
                return new AMIconsSelectResponse(model, this);
            else
                return new AMIconsSelectResponse(this);
        }

        /// <summary>
        /// The checkbox column comes first. id is declared as a data column, and
        /// CustomViewParameters reads it from rowData to build each icon URL.
        /// </summary>
        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Icon, ColumnIds.Icon, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.System, ColumnIds.System, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.IsUsed, ColumnIds.IsUsed, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDataColumn("id", true);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            switch (dbColumn)
            {
                case nameof(ColumnIds.Icon):
                    {
                        var res = new Dictionary<string, object>();
                        // Unboxes the row id as a nullable int and requests the icon at the size
                        // held in CacheParams.ObjectIcons. For example, row id 7 yields the
                        // Object/Icon action URL with id=7.
                        res.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["id"], intSize = CacheParams.ObjectIcons.Value }));
                        return res;
                    }

                default:
                    return base.CustomViewParameters(dbColumn, rowData);
            }
        }

        public override string DefaultSortExpression()
        {
            return "[Name] ASC";
        }

        public class AMIconsSelectResponse : SelectCallbackResponse
        {
            public AMIconsSelectResponse(AMIconsGrid grid) : base(grid)
            {
            }

            public AMIconsSelectResponse(CallbackModel model, AMIconsGrid grid) : base(model, grid)
            {
            }

            protected override void FormatQuery()
            {
                // The aliases id, Name, Icon, System and IsUsed line up with the grid's column
                // names. Name and Icon both come from txtDesc, and System is 1 whenever uid is
                // set. IsUsed is 1 as soon as any tblNode row points at the icon through
                // lintIconId, so an icon used by ten nodes and one used by a single node both show
                // 1.
                _query = @"
select 
	intIconId as id,
	txtDesc as [Name],
	txtDesc as Icon,
	CASE 
        WHEN uid IS NULL THEN CAST(0 as bit) ELSE CAST(1 as bit) END AS [System],
	CASE WHEN exists(select top 1 1 from tblNode where lintIconId = intIconId)
       THEN CAST(1 as bit)
       ELSE CAST(0 as bit)
       END IsUsed
from tblIcon
";
            }
        }
    }
}
