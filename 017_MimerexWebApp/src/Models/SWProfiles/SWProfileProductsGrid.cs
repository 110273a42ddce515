/*
 * Grid of the product rows of one software profile, both direct ones and those that come through
 * subprofiles. Constructors take the profile id either as an int or from the "profileId" entry of
 * callback data, then declare columns and load the saved state. OnInitialSelect writes the id back
 * under that same key. The nested response builds the SQL filtered on ProfileId. RowClass and the
 * icon cell read the liSwPresenceId, bolValid and subprofile values of each row.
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
    public class SWProfileProductsGrid : WebGrid
    {
        /// <summary>
        /// These names match the column aliases of the query in FormatQuery, and name is also used
        /// by DefaultSortExpression.
        /// </summary>
        public enum ColumnIds
        {
            sIcon,
            name,
            presence,
            subprofile,
            active,
            cCheckBoxSelect
        }

        public const string PROFILE_NAME = "Asset\\SWProfileProductsListCtrl";

        public int ProfileId { get; private set; }

        /// <summary>
        /// int.Parse throws when the "profileId" key is missing (KeyNotFoundException) or is not an
        /// integer (FormatException).
        /// </summary>
        public SWProfileProductsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            ProfileId = int.Parse(additionalData["profileId"]);
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }

        public SWProfileProductsGrid(int profileId) : base(PROFILE_NAME)
        {
            ProfileId = profileId;
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// ProfileId stays 0 here, so the query filters on profile id 0.
        /// </summary>
        public SWProfileProductsGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_SWProfileProducts_StateString;
        }


        /// <summary>
        /// Stored under "profileId", the same key the dictionary constructor parses.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["profileId"] = ProfileId.ToString();
        }

        public class SWProfileProductsSelectResponse : SelectCallbackResponse
        {
            public SWProfileProductsSelectResponse(SWProfileProductsGrid grid) : base(grid)
            { }

            public SWProfileProductsSelectResponse(CallbackModel model, SWProfileProductsGrid grid) : base(model, grid)
            { }

            /// <summary>
            /// Returns one row per tSwProfileProduct row of the profile, including inherited rows,
            /// whose subprofile column carries the member profile's name. The name joins name,
            /// version and edition, each followed by a space when present. For example, "Office",
            /// "2019" and NULL give "Office 2019 ". LEFT JOINs keep rows whose product or
            /// subprofile row is missing.
            /// </summary>
            protected override void FormatQuery()
            {
                // Localized presence labels are embedded as SQL literals with single quotes
                // doubled, so a label containing an apostrophe stays valid, and unknown presence
                // ids show the Optional label. active is 0 when another row of the same profile
                // and product has a higher presence id. For example, a product that is Optional
                // (1) directly and Forbidden (3) through a subprofile shows the Optional row as
                // not effective.
                _query =
    $@"
SELECT pfpd.liProductId, pfpd.liSwProfileId, '' AS sIcon, ISNULL(pd.txtName + ' ', '') + ISNULL(pd.txtVersion + ' ', '') + ISNULL(pd.txtEdition, '') name, pd.bolValid, 
case when pfpd.liSwPresenceId = 1 then '{Localization.Optional.Replace("'", "''")}' 
     when pfpd.liSwPresenceId = 2 then '{Localization.Obligatory.Replace("'", "''")}' 
     when pfpd.liSwPresenceId = 3 then '{Localization.Forbidden.Replace("'", "''")}' 
     else '{Localization.Optional.Replace("'", "''")}' end as presence, pfpd.liSwPresenceId, pf.sSwProfile subprofile,
CASE WHEN EXISTS(SELECT * FROM tSwProfileProduct pfpd2 WHERE pfpd.liSwProfileId = pfpd2.liSwProfileId AND pfpd.liProductId = pfpd2.liProductId AND pfpd.liSwPresenceId < pfpd2.liSwPresenceId ) THEN CAST(0 as bit) ELSE CAST(1 as bit) END active
FROM tSwProfileProduct pfpd
LEFT JOIN tblProduct pd ON pd.intProductId = pfpd.liProductId
LEFT JOIN tSwProfile pf ON pf.iSwProfileId = pfpd.liMemberSwProfileId
WHERE pfpd.liSwProfileId = @ProfileId";
                // The profile id is bound as an Int32 parameter rather than interpolated into the
                // text.
                _whereParameters.Add("ProfileId", ((SWProfileProductsGrid)_grid).ProfileId, DbType.Int32);
            }
        }

        /// <summary>
        /// A null model takes the grid-only constructor, otherwise the callback model is passed
        /// through.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            return model == null ? new SWProfileProductsSelectResponse(this) : new SWProfileProductsSelectResponse(model, this);
        }

        /// <summary>
        /// Rows that come through a subprofile get the "grid-ticket-closed " class. A NULL
        /// subprofile arrives as DBNull, whose ToString is empty, so direct rows get no class.
        /// </summary>
        public override string RowClass(IDictionary<string, object> rowData)
        {
            if (!string.IsNullOrEmpty(rowData["subprofile"]?.ToString()))
                return "grid-ticket-closed ";
            return string.Empty;
        }

        /// <summary>
        /// For the sIcon column, an icon tuple (icon name, colour class, localized label) is chosen
        /// by presence id. A product with bolValid false is greyed, for example Obligatory and
        /// invalid gives the arrow icon in grey. An unknown presence id falls back to the green
        /// Optional icon whatever the validity. showText false renders the icon without its text,
        /// and every other column uses the base behaviour.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "sIcon")
            {
                Dictionary<string, object> result = new Dictionary<string, object>();

                List<Tuple<string, string, string>> iconList = new List<Tuple<string, string, string>>();

                switch (Convert.ToInt32(rowData["liSwPresenceId"]))
                {
                    case 1:
                        iconList.Add(new Tuple<string, string, string>("question_circle_20_regular", (bool)rowData["bolValid"] ? "fabric-icon__green" : "fabric-icon__grey", Localization.Optional));
                        break;
                    case 2:
                        iconList.Add(new Tuple<string, string, string>("arrow_circle_down_20_regular", (bool)rowData["bolValid"] ? "fabric-icon__yellow" : "fabric-icon__grey", Localization.Obligatory));
                        break;
                    case 3:
                        iconList.Add(new Tuple<string, string, string>("prohibited_20_regular", (bool)rowData["bolValid"] ? "fabric-icon__red" : "fabric-icon__grey", Localization.Forbidden));
                        break;
                    default:
                        iconList.Add(new Tuple<string, string, string>("question_circle_20_regular", "fabric-icon__green", Localization.Optional));
                        break;
                }

                result.Add("showText", false);
                result.Add("icons", iconList);

                return result;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// The visible columns use ColumnIds names that match the query aliases. The data columns
        /// carry liSwPresenceId and bolValid, which CustomViewParameters reads, along with the
        /// product and profile ids. The checkbox column is declared first.
        /// </summary>
        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter |
                ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn(Localization.Icon, ColumnIds.sIcon, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn(Localization.coProduct, ColumnIds.name, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn(Localization.Presence, ColumnIds.presence, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn(Localization.Subprofile, ColumnIds.subprofile, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDbColumn(Localization.Effective, ColumnIds.active, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
            AddDataColumn("liProductId", true);
            AddDataColumn("liSwProfileId");
            AddDataColumn("bolValid");
            AddDataColumn("liSwPresenceId");
        }

        /// <summary>
        /// Expands to "name ASC", sorting by the composed product name.
        /// </summary>
        public override string DefaultSortExpression()
        {
            return $"{ColumnIds.name} ASC";
        }
    }
}
