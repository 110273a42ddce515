/*
 * Lists every opening-hours record in an admin grid, with its time zone, its holiday region and
 * whether any tSla row refers to it. The parameterless constructor declares the columns and loads
 * saved state, and the dictionary constructor chains to it and ignores its argument.
 * GetSelectCallbackResponse builds the nested response, whose query has no parameters, so every
 * record is eligible.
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
    public class OpeningHoursGrid : WebGrid
    {
        public const string PROFILE_NAME = "Hd\\OpeningHoursListCtrl";

        /// <summary>
        /// Apart from cCheckBoxSelect, these names match the column aliases produced by the inner
        /// select in FormatQuery.
        /// </summary>
        public enum ColumnIds
        {
            OpeningHour,
            Description,
            Notes,
            TimeZone,
            ExcludeHolidays,

            cCheckBoxSelect,
        };

        public override bool CountTotalItems => true;

        public OpeningHoursGrid():base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// json parameters ctor
        /// </summary>
        public OpeningHoursGrid(Dictionary<string, string> additionalData) : this()
        {
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_OpeningHours_StateString;
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel? model)
        {
            return model == null ? new OpeningHoursSelectResponse(this) : new OpeningHoursSelectResponse(model, this);
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

            AddDbColumn<ColumnIds>(Localization.Name, ColumnIds.OpeningHour, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Description, ColumnIds.Description, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Notes, ColumnIds.Notes, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.TimeZone, ColumnIds.TimeZone, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // This column shows the bank holiday region name, which is text, hence NVarChar. It is
            // NULL when the record has no region.
            AddDbColumn<ColumnIds>(Localization.ExcludeHolidays, ColumnIds.ExcludeHolidays, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDataColumn("OpeningHourId", true);
            // IsUsed carries the 1-or-NULL flag from the query's correlated subquery.
            AddDataColumn("IsUsed");
        }

        public override string? DefaultSortExpression()
        {
            return "OpeningHour ASC";
        }


        public class OpeningHoursSelectResponse : SelectCallbackResponse
        {
            public OpeningHoursSelectResponse(OpeningHoursGrid grid) : base(grid)
            { }

            public OpeningHoursSelectResponse(CallbackModel model, OpeningHoursGrid grid) : base(model, grid)
            { }

            protected override void FormatQuery()
            {
                // The inner select is wrapped as derived table t so that the outer correlated
                // subquery can refer to the OpeningHourId alias, which SQL does not allow at the
                // same select level. TimeZone uses the record's own zone name. When TimeZoneId is
                // null or unmatched, it falls back to the text of tString row 73, then a space,
                // then the name of the zone whose uid equals the DefaultTimeZone property. A NULL
                // in either part makes the whole value NULL.
                _query = @"
select *, (select top 1 1 from tSla where liOpeningHoursId = t.OpeningHourId) as IsUsed
from (select OH.iOpeningHoursId OpeningHourId, OH.sOpeningHours OpeningHour, OH.mDescription as 'Description', mNotes Notes,isnull(TZ.DisplayName,TS.mString+' '+TZD.DisplayName) TimeZone, BHR.sBankHolidayRegion ExcludeHolidays
from tOpeningHours OH 
left join tBankHolidayRegion BHR on OH.BankHolidayRegionId = BHR.iBankHolidayRegionId
left join tProperty TP on TP.sProperty = 'DefaultTimeZone'
left join TimeZone TZ on OH.TimeZoneId = TZ.id  
left join TimeZone TZD on TP.sPropertyValue = TZD.uid 
left join tString TS on TS.iStringId = 73 ) t";
            }
        }
    }
}
