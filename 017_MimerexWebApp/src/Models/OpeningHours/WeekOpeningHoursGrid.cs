/*
 * Defines the admin grid that lists the weekly opening-hours rows of one parent opening-hours
 * record. Each constructor sets OpeningHourId, and the nested select response reads it to filter
 * its SQL through the @OpeningHourId parameter. The id is sent to the client in the initial
 * select's additional parameters under "openingHourId", and later callbacks rebuild the grid from
 * that dictionary, so the key must stay the same in both places. DeclareColumns registers the
 * columns against ColumnIds, and CustomViewParameters turns raw row values into cell parameters:
 * checkmark icons for true day flags, and plain values for times and dates.
 */
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Mimerex.WebApp.Infrastructure.Attributes;

namespace Mimerex.WebApp.Models.OpeningHours;

/// <summary>
/// Only users in one of these three roles may use this grid.
/// </summary>
[AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager")]
public class WeekOpeningHoursGrid : WebGrid
{
    /// <summary>
    /// The base grid receives this profile name, and both constructors pass it.
    /// </summary>
    public const string PROFILE_NAME = "Hd\\WeekOpeningHoursListCtrl";

    public int OpeningHourId { get; private set; }

    /// <summary>
    /// Columns must be declared before LoadState so the saved state can be applied to them.
    /// </summary>
    public WeekOpeningHoursGrid(int openingHourId) : base(PROFILE_NAME)
    {
        OpeningHourId = openingHourId;
        AllowHighlight = true;
        AllowClickToUrl = true;

        DeclareColumns();
        LoadState();
    }  

    /// <summary>
    /// Callbacks rebuild the grid from client data. A missing or non-numeric "openingHourId" gives
    /// 0, and this path does not load saved state or set the highlight and click options.
    /// </summary>
    public WeekOpeningHoursGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
    {
        OpeningHourId = additionalData.ContainsKey("openingHourId") ? (int.TryParse(additionalData["openingHourId"], out var id) ? id : 0) : 0;
        DeclareColumns();
    }


    #region Methods

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue()
    {
        return Localization.Admin_WeekOpeningHours_StateString;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // The parent id goes to the client here so it comes back in additionalData on later
        // callbacks.
        response.AdditionalParameters["openingHourId"] = OpeningHourId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        // A null callback model means the first load and uses the grid-only constructor; otherwise
        // the callback's settings are passed on.
        return model == null ? new WeekOpeningHoursSelectResponse(this) : new WeekOpeningHoursSelectResponse(model, this);
    }

    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        var days = new string[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        // A column whose name contains a day name, such as "Monday", shows a checkmark icon with
        // no text when its value is true. A false or null value skips the remaining checks,
        // because no day column matches them, and falls through to the base.
        if (days.Any(dbColumn.Contains) && ((bool?)rowData[dbColumn]).GetValueOrDefault())
        {
            return new Dictionary<string, object>
            {
                { "showText", false },
                { "icons", new List<Tuple<string, string, string>> { new Tuple<string, string, string>("checkmark_20_regular", "fabric-icon__secondary", null) } }
            };
        }

        // The time columns pass the stored decimal hour on unchanged to the TimeCell view.
        if (dbColumn == "ClosingHour")
        {
            return new Dictionary<string, object>
            {
                { "value", rowData["ClosingHour"] }
            };
        }

        if (dbColumn == "OpeningHour")
        {
            return new Dictionary<string, object>
            {
                { "value", rowData["OpeningHour"] }
            };
        }

        // The date columns add a "formatWithoutTime" key, with a null value, next to the raw
        // value.
        if (dbColumn == "ValidSince")
        {
            return new Dictionary<string, object>
            {
                { "value", rowData["ValidSince"] },
                { "formatWithoutTime", null }
            };
        }

        if (dbColumn == "InvalidSince")
        {
            return new Dictionary<string, object>
            {
                { "value", rowData["InvalidSince"] },
                { "formatWithoutTime", null }
            };
        }
        
        return base.CustomViewParameters(dbColumn, rowData);
    }


    public override void DeclareColumns()
    {
        // The checkbox column cannot be filtered, is centred and is marked permanent.
        this.AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter 
            | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter 
            | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

        // Active has no cell view, unlike the day columns, which render through the fabric icon
        // view that uses the icon parameters from CustomViewParameters.
        this.AddDbColumn(Localization.Active, ColumnIds.Active, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false, null);
        this.AddDbColumn(Localization.MondayShort, ColumnIds.Monday, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false, null);
        this.AddDbColumn(Localization.TuesdayShort, ColumnIds.Tuesday, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false, null);
        this.AddDbColumn(Localization.WednesdayShort, ColumnIds.Wednesday, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false, null);
        this.AddDbColumn(Localization.ThursdayShort, ColumnIds.Thursday, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false, null);
        this.AddDbColumn(Localization.FridayShort, ColumnIds.Friday, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false, null);
        this.AddDbColumn(Localization.SaturdayShort, ColumnIds.Saturday, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false, null);
        this.AddDbColumn(Localization.SundayShort, ColumnIds.Sunday, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false, null);

        this.AddDbColumn(Localization.ValidFrom, ColumnIds.ValidSince, SqlDbType.DateTime, "Grid/Cells/DateTimeCell", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
        this.AddDbColumn(Localization.ValidTo, ColumnIds.InvalidSince, SqlDbType.DateTime, "Grid/Cells/DateTimeCell", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
        
        this.AddDbColumn(Localization.OpenedTo, ColumnIds.ClosingHour, SqlDbType.NVarChar, "Grid/Cells/TimeCell", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        this.AddDbColumn(Localization.OpenedFrom, ColumnIds.OpeningHour, SqlDbType.NVarChar, "Grid/Cells/TimeCell", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

        // WeekOpeningHoursId matches the alias of the query's row key.
        this.AddDataColumn("WeekOpeningHoursId");
    }
    public override string DefaultSortExpression()
    {
        // By default, rows are sorted by start of validity, oldest first.
        return "ValidSince ASC";
    }

    #endregion
    /// <summary>
    /// The numeric values are the column ids passed to AddDbColumn and AddCheckboxColumn.
    /// </summary>
    public enum ColumnIds : int
    {
        Active = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7,
        ValidSince = 8,
        InvalidSince = 9,
        ClosingHour = 10,
        OpeningHour = 11,
        cCheckBoxSelect = 12
    }

    public class WeekOpeningHoursSelectResponse : SelectCallbackResponse
    {
        public WeekOpeningHoursSelectResponse(WeekOpeningHoursGrid grid) : base(grid)
        {
        }

        public WeekOpeningHoursSelectResponse(CallbackModel model, WeekOpeningHoursGrid grid) : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            // Active is computed in SQL: it is 1 when the row started before now and its end is
            // null or in the future. A null end is replaced by getdate()+1, which is always later
            // than now. For example, a row that started yesterday and has no end gives 1, while a
            // row that started tomorrow gives 0.
            _query =
@"
select 
    iWeekOpeningHoursId WeekOpeningHoursId,
    nOpeningHour OpeningHour, 
    nClosingHour ClosingHour, 
    bSunday Sunday, 
    bMonday Monday, 
    bTuesday Tuesday, 
    bWednesday Wednesday, 
    bThursday Thursday, 
    bFriday Friday, 
    bSaturday Saturday, 
    dValidSince ValidSince, 
    dInvalidSince InvalidSince, 
    CAST(CASE WHEN dValidSince < getdate() and ISNULL(dInvalidSince,getdate()+1) > getdate() THEN 1 ELSE 0 END AS bit) Active 
from tWeekOpeningHours 
where liOpeningHoursId = @OpeningHourId";

            // The parent id comes from the owning grid, so the list shows only rows whose
            // liOpeningHoursId matches; an id of 0 from the callback constructor is passed the
            // same way.
            _whereParameters.Add("OpeningHourId", ((WeekOpeningHoursGrid)_grid).OpeningHourId);
        }
    }
}
