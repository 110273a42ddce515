/*
 * Grid listing every software profile, plus SWProfilesModel, which wraps a new instance for the
 * page. The query is unfiltered over tSwProfile, and the icon column is chosen per row from
 * bMemberSwProfile. The total item count is enabled and the default sort is by profile name
 * ascending.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.SWProfiles
{
    [AccessAuthorize(Roles = "Administrator,SWProfilesManager,SettingsManager,AssetAdministrator")]
    public class SWProfilesGrid : WebGrid
    {
        public enum ColumnIds
        {
            sIcon,
            sSwProfile,
            mDescription,
            mNotes,
            bMemberSwProfile,
            cCheckBoxSelect
        }

        public const string PROFILE_NAME = "Asset\\SWProfilesListCtrl";

        /// <summary>
        /// Turns on the base grid's total item count, which SWProfileProductsGrid leaves at its
        /// base value.
        /// </summary>
        public override bool CountTotalItems => true;

        public SWProfilesGrid() : base(PROFILE_NAME) {
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// The callback data is ignored because this grid has no parameter to restore, so it builds
        /// exactly like the parameterless constructor.
        /// </summary>
        public SWProfilesGrid(Dictionary<string, string> additionalData) : this()
        { }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_SWProfiles_StateString;
        }

        public class SWProfilesSelectResponse : SelectCallbackResponse
        {
            public SWProfilesSelectResponse(SWProfilesGrid grid) : base(grid)
            { }

            public SWProfilesSelectResponse(CallbackModel model, SWProfilesGrid grid) : base(model, grid)
            { }

            /// <summary>
            /// There is no WHERE clause and no parameters, so every profile row is returned. sIcon
            /// is an empty placeholder column whose content comes from CustomViewParameters.
            /// </summary>
            protected override void FormatQuery()
            {
                _query =
    $@"SELECT iSwProfileId, '' AS sIcon, sSwProfile, mDescription, mNotes, bMemberSwProfile FROM tSwProfile";
            }
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            return model == null ? new SWProfilesSelectResponse(this) : new SWProfilesSelectResponse(model, this);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "sIcon")
            {
                Dictionary<string, object> result = new Dictionary<string, object>();

                List<Tuple<string, string, string>> iconList = new List<Tuple<string, string, string>>();


                // Compared as strings: true gives "True" and matches. false, and DBNull from a
                // NULL flag, do not match, so those rows get the profile icon.
                if (rowData["bMemberSwProfile"].ToString() == true.ToString())
                {
                    iconList.Add(new Tuple<string, string, string>("content_view_gallery_20_regular", "fabric-icon__black", Localization.Subprofile));
                }
                else
                {
                    iconList.Add(new Tuple<string, string, string>("preview_link_20_regular", "fabric-icon__black", Localization.Profile));
                }

                result.Add("showText", false);
                result.Add("icons", iconList);

                return result;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Visible columns match the query's column names, and iSwProfileId is carried as a data
        /// column with the true flag.
        /// </summary>
        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter |
                ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn(Localization.Icon, ColumnIds.sIcon, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn(Localization.Name, ColumnIds.sSwProfile, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn(Localization.Description, ColumnIds.mDescription, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn(Localization.Notes, ColumnIds.mNotes, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn(Localization.Subprofile, ColumnIds.bMemberSwProfile, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);

            AddDataColumn("iSwProfileId", true);
        }

        /// <summary>
        /// Expands to "sSwProfile ASC".
        /// </summary>
        public override string DefaultSortExpression()
        {
            return $"{ColumnIds.sSwProfile} ASC";
        }
    }

    public class SWProfilesModel
    {
        public SWProfilesGrid Grid { get; set; }

        public SWProfilesModel()
        {
            Grid = new SWProfilesGrid();
        }
    }
}
