/*
 * Admin grid that lists detection profiles, open only to the roles named in its AccessAuthorize
 * attribute. The constructor declares the columns and then loads the state saved under
 * PROFILE_NAME. The nested DetectProfilesSelectResponse supplies the SQL behind those columns and
 * joins in the method names for hardware and software. Rows can be highlighted and open a URL on
 * click, the grid counts total items, and it sorts by profile name unless told otherwise.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.DetectProfiles
{
    [AccessAuthorize(Roles = "Administrator,AssetAdministrator,SettingsManager")]
    public class DetectProfilesGrid : WebGrid
    {
        /// <summary>
        /// Passed to the base constructor as the grid's profile name.
        /// </summary>
        public const string PROFILE_NAME = "WebApp\\DetectProfilesGrid";
        /// <summary>
        /// Column identifiers. Every name except cCheckBoxSelect matches a column alias in the
        /// select query.
        /// </summary>
        public enum ColumnIds
        {
            ProfileName,
            DefaultProfile,
            DetectPeriod,
            HwDetectMethod,
            SwDetectMethod,
            SwIsFull,
            cCheckBoxSelect,
        }

        public override bool CountTotalItems
        {
            get { return true; }
        }

        public DetectProfilesGrid()
            : base(PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;

            this.DeclareColumns();
            this.LoadState();
        }

        /// <summary>
        /// The extra data is accepted but not used; this builds the same grid as the parameterless
        /// constructor.
        /// </summary>
        public DetectProfilesGrid(Dictionary<string, string> additionalData)
            : this()
        {

        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_DetectProfiles_StateString;
        }

        /// <summary>
        /// A null model gives a response built from the grid alone; otherwise the callback model is
        /// passed in as well.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new DetectProfilesSelectResponse(this);

            return new DetectProfilesSelectResponse(model, this);
        }

        public override void DeclareColumns()
        {
            // The selection checkbox column has no filter, is centered, and carries the
            // permanent-checkbox flag.
            this.AddCheckboxColumn<DetectProfilesGrid.ColumnIds>(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter
                                                                                              | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter
                                                                                              | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

            // Every data column is sortable and left-aligned. The SqlDbType sets the column's
            // value type, and Bit is used for the two flag columns.
            this.AddDbColumn<ColumnIds>(Localization.Name, ColumnIds.ProfileName, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Default, ColumnIds.DefaultProfile, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn<ColumnIds>(Localization.DetectPeriodDays, ColumnIds.DetectPeriod, SqlDbType.Int, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.HwDetectMethod, ColumnIds.HwDetectMethod, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.SwDetectMethod, ColumnIds.SwDetectMethod, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.FullSwDetect, ColumnIds.SwIsFull, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // The id is the rows' key, a data column with no header; the query supplies it as dp.id.
            this.AddDataColumn("id", true);
        }

        public override string DefaultSortExpression()
        {
            return "ProfileName ASC";
        }

        public class DetectProfilesSelectResponse : SelectCallbackResponse
        {
            public DetectProfilesSelectResponse(DetectProfilesGrid grid) : base(grid) { }

            public DetectProfilesSelectResponse(CallbackModel model, DetectProfilesGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                #region SQL sql query
                // The query has no WHERE or ORDER BY clause. The left joins keep profiles whose
                // method ids are null, and those rows show null method names.
                _query = @"
            SELECT 
                dp.id,
                dp.ProfileName,
                dp.DefaultProfile,
                dp.DetectPeriod,
                hwMethod.Name as HwDetectMethod,
                swMethod.Name as SwDetectMethod,
                dp.SwIsFull
            FROM DetectProfile dp
            left join DetectMethod hwMethod on hwMethod.id = dp.HwMethodId
            left join DetectMethod swMethod on swMethod.id = dp.SwMethodId";
                #endregion
            }
        }
    }
}
