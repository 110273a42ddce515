/*
 * Lists the exception periods of one opening-hours record in an admin grid, filtered by that
 * record's id. Either constructor sets OpeningHourId and declares the columns. OnInitialSelect
 * passes the id out under "openingHourId", the same key the dictionary constructor parses.
 * GetSelectCallbackResponse builds the nested response, and its FormatQuery reads the id back from
 * its grid to bind the query parameter.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.OpeningHours
{
    [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager")]
    public class OpeningHoursExceptionsGrid : WebGrid
    {
        public const string PROFILE_NAME = "Hd\\OpeningHoursExceptionsListCtrl";

        /// <summary>
        /// Open, FromDate, ToDate and Notes match the column aliases in FormatQuery's select, and
        /// FromDate is also the name DefaultSortExpression sorts on.
        /// </summary>
        public enum ColumnIds
        {
            Open,
            FromDate,
            ToDate,
            Notes,
            cCheckBoxSelect,
        };

        /// <summary>
        /// Only the constructors set it. An id of 0 makes the query match exception rows whose
        /// liOpeningHoursId is 0.
        /// </summary>
        public int OpeningHourId
        {
            get;
            private set;
        }

        public OpeningHoursExceptionsGrid(int openingHourId) : base(PROFILE_NAME)
        {
            OpeningHourId = openingHourId;

            // Unlike the dictionary constructor, this one also enables highlight and click-to-URL
            // and calls LoadState.
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// json parameters ctor
        /// </summary>
        public OpeningHoursExceptionsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            // A missing or non-numeric value, such as "abc", falls back to 0 instead of throwing.
            OpeningHourId = (additionalData.ContainsKey("openingHourId") && int.TryParse(additionalData["openingHourId"], out int idVal)) ? idVal : 0;

            DeclareColumns();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_OpeningHoursExceptions_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // The id is written as a string under the key the dictionary constructor reads, so id
            // 12 goes out as "12".
            response.AdditionalParameters["openingHourId"] = OpeningHourId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel? model)
        {
            // A null model picks the response constructor that takes only the grid.
            return model == null ? new OpeningHoursExceptionsSelectResponse(this) : new OpeningHoursExceptionsSelectResponse(model, this);
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

            AddDbColumn<ColumnIds>(Localization.OpenedUpperCase, ColumnIds.Open, SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.From, ColumnIds.FromDate, SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Localization.ToDate2, ColumnIds.ToDate, SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Localization.Notes, ColumnIds.Notes, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // This column is not in ColumnIds; it is filled from the OpeningHoursExceptionId alias
            // in the query.
            AddDataColumn("OpeningHoursExceptionId", true);
        }

        public override string? DefaultSortExpression()
        {
            return "FromDate ASC";
        }


        public class OpeningHoursExceptionsSelectResponse : SelectCallbackResponse
        {
            public OpeningHoursExceptionsSelectResponse(OpeningHoursExceptionsGrid grid) : base(grid)
            { }

            public OpeningHoursExceptionsSelectResponse(CallbackModel model, OpeningHoursExceptionsGrid grid) : base(model, grid)
            { }

            protected override void FormatQuery()
            {
                _query =
@"
select 
    iOpeningHoursExceptionId OpeningHoursExceptionId, 
    dFrom as 'FromDate', 
    dTo as 'ToDate', 
    bOpen as 'Open', 
    mNotes as Notes  
from tOpeningHoursException OE 
where liOpeningHoursId = @OpeningHourId";

                // The cast holds because both response constructors accept only an
                // OpeningHoursExceptionsGrid. The value binds to @OpeningHourId in the where
                // clause.
                _whereParameters.Add("OpeningHourId", ((OpeningHoursExceptionsGrid)_grid).OpeningHourId);
            }
        }
    }
}
