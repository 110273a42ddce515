/*
 * Loads, saves and deletes weekly opening-hours rows and converts between stored decimal hours and
 * "hh:mm" strings for editing. Get reads a row by id and formats nOpeningHour/nClosingHour into
 * OpenedFrom/OpenedTo, or returns a new model for a parent id with Monday to Friday preselected.
 * CreateOrUpdate runs the reverse: it parses the strings back into hours and copies the validity
 * dates into their columns before an insert or update. Each write refreshes the parent's cache
 * through OpeningHoursRepository.UpdateCache, inside a ConnectionScope transaction.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Resources;
using Mimerex.API.Utils;
using Mimerex.API;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using System;
using System.Linq;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models.OpeningHours;
public class WeekOpeningHourModel : tWeekOpeningHours
{
    public WeekOpeningHourModel() 
    {
        // Empty strings keep a new model's time fields non-null for binding.
        OpenedFrom = string.Empty;
        OpenedTo = string.Empty;
    }

    public string OpenedTo { get; set; }
    public string OpenedFrom { get; set; }
    public CustomDateTimeModel ValidSince
    {
        // An unset start date (DateTime.MinValue) is shown as the current UTC time, so a new
        // record defaults to "valid from now".
        get { return new CustomDateTimeModel(dValidSince == DateTime.MinValue ? DateTime.Now.ToUniversalTime() : dValidSince, false); }
        // A null posted value falls back to DateTime.Now, which is local time, unlike the UTC
        // default in the getter.
        set { dValidSince = value.Value ?? DateTime.Now; }
    }
    public CustomDateTimeModel InvalidSince
    {
        get { return new CustomDateTimeModel(dInvalidSince, false); }
        // The end date may stay null, which leaves the row open-ended.
        set { dInvalidSince = value.Value; }
    }

    /// <summary>
    /// vrátí objekt, pokud je nalezen podle ID (weekOpeningHoursId)
    /// </summary>
    public static WeekOpeningHourModel Get(int weekOpeningHoursId, int openingHoursId)
    {
        using (var scopeInfo = ConnectionScope.Get())
        {
            var model = new WeekOpeningHourModel();
            if (weekOpeningHoursId != 0)
            {
                model = scopeInfo.Connection.Query<WeekOpeningHourModel>("select * from tWeekOpeningHours where iWeekOpeningHoursId  = @weekOpeningHoursId", new { weekOpeningHoursId }, scopeInfo.Transaction).SingleOrDefault();
                if (model == null) throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
                // Fractional hours become "hh:mm". For example, 17.75 gives "17:45". The closing
                // time uses total hours, so 24.0 shows as "24:00".
                var closing = TimeSpan.FromHours(model.nClosingHour);
                model.OpenedTo = string.Format("{0:00}:{1:00}", (int)closing.TotalHours, closing.Minutes);
                // The "hh" format shows only the 0–23 hour part, so this form suits the opening
                // time, while the closing time above is formatted separately to allow 24:00.
                model.OpenedFrom = TimeSpan.FromHours(model.nOpeningHour).ToString(@"hh\:mm");
            }
            else
            {
                model.liOpeningHoursId = openingHoursId;
                // New rows start with the five weekdays checked, and Saturday and Sunday keep
                // their default false.
                model.bThursday = model.bFriday = model.bWednesday = model.bTuesday = model.bMonday = true;
            }
            return model;
        }
    }

    public static bool CreateOrUpdate(WeekOpeningHourModel model)
    {
        using (var scopeInfo = ConnectionScope.Get())
        {
            model.dValidSince = model.ValidSince.Value.Value;
            model.dInvalidSince = model.InvalidSince.Value;
            // An "hh:mm" string becomes decimal hours; for example, "08:30" gives 8.5.
            model.nOpeningHour = TimeSpan.Parse(model.OpenedFrom).TotalHours;
            // "24:00" is mapped straight to 24 because TimeSpan.Parse does not take 24 in its hour
            // field, and it matches the "24:00" that Get produces.
            model.nClosingHour = model.OpenedTo == "24:00" ? 24 : TimeSpan.Parse(model.OpenedTo).TotalHours;

            // A non-zero id updates the row; 0 inserts it.
            if (model.iWeekOpeningHoursId != 0)
            {
                scopeInfo.Connection.Update<tWeekOpeningHours>(model, scopeInfo.Transaction);
            }
            else
            {
                scopeInfo.Connection.Insert<tWeekOpeningHours>(model, scopeInfo.Transaction);
            }

            var openingHoursRepository = new OpeningHoursRepository();
            openingHoursRepository.UpdateCache(model.liOpeningHoursId);

            return true;
        }
    }

    public static bool Delete(string ids, int openingHoursId)
    {
        var list = ids.ToIntList();
        // No parseable ids returns false without touching the database.
        if (list.Count() == 0) return false;

        using (var scopeInfo = ConnectionScope.Get())
        {
            var sql = "delete from tWeekOpeningHours where iWeekOpeningHoursId in @openingHoursIds";
            scopeInfo.Connection.Execute(sql, new { openingHoursIds = list }, scopeInfo.Transaction);

            var openingHoursRepository = new OpeningHoursRepository();
            // The cache is refreshed for the caller's parent id, which must be the parent of the
            // deleted rows.
            openingHoursRepository.UpdateCache(openingHoursId);
        }

        return true;
    }
}
