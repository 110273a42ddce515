/*
 * Loads, saves and deletes opening-hours exception rows, adding two editable date wrappers on top
 * of the table row it inherits. Get either reads one row by id and fills From/To from dFrom/dTo,
 * or returns a blank model tied to a parent opening-hours id. CreateOrUpdate copies From/To back
 * into the columns before writing. Each write refreshes the parent's cache through
 * OpeningHoursRepository.UpdateCache, and all database work runs on the ConnectionScope connection
 * and transaction.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD;
using System.Linq;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.API.Utils;
using System;

namespace Mimerex.WebApp.Models.OpeningHours;
public class OpeningHourExceptionModel : tOpeningHoursException
{
    /// <summary>
    /// Both wrappers are created up front so a new, unsaved model never has null From/To when it is
    /// bound or saved.
    /// </summary>
    public OpeningHourExceptionModel() 
    {
        From = new CustomDateTimeModel();
        To = new CustomDateTimeModel();
    }

    public CustomDateTimeModel From { get; set; }
    public CustomDateTimeModel To { get; set; }

    public static OpeningHourExceptionModel Get(int openingHourExceptionId, int openingHoursId)
    {
        using (var scopeInfo = ConnectionScope.Get())
        {
            var model = new OpeningHourExceptionModel();
            // An id of 0 means "new exception": nothing is queried and only the parent id is set.
            if (openingHourExceptionId != 0)
            {
                model =  scopeInfo.Connection.Query<OpeningHourExceptionModel>("select * from tOpeningHoursException where iOpeningHoursExceptionId  = @openingHourExceptionId", new { openingHourExceptionId }, scopeInfo.Transaction).SingleOrDefault();
                // A missing row becomes an HTTP 404 rather than a null model.
                if (model == null) throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
                model.From = new CustomDateTimeModel(model.dFrom, true);
                model.To = new CustomDateTimeModel(model.dTo, true);
            }
            else
            {
                model.liOpeningHoursId = openingHoursId;
            }
            return model;
        }
    }

    public static bool CreateOrUpdate(OpeningHourExceptionModel model)
    {
        using (var scopeInfo = ConnectionScope.Get())
        {
            // From.Value and To.Value are nullable dates, so a wrapper with no value throws here
            // before anything is written.
            model.dFrom = model.From.Value.Value;
            model.dTo = model.To.Value.Value;

            // A non-zero id updates the existing row; 0 inserts a new one.
            if (model.iOpeningHoursExceptionId != 0)
            {
                scopeInfo.Connection.Update<tOpeningHoursException>(model, scopeInfo.Transaction);
            }
            else
            {
                scopeInfo.Connection.Insert<tOpeningHoursException>(model, scopeInfo.Transaction);
            }

            var openingHoursRepository = new OpeningHoursRepository();
            // The cache is keyed by the parent opening-hours id, so the model must carry the
            // correct liOpeningHoursId.
            openingHoursRepository.UpdateCache(model.liOpeningHoursId);
            
            return true;
        }
    }

    public static bool Delete(string ids, int openingHoursId)
    {
        var list = ids.ToIntList();
        // An id string that yields no integers returns false and never opens a connection.
        if (list.Count() == 0) return false;

        using (var scopeInfo = ConnectionScope.Get())
        {
            var sql = "delete from tOpeningHoursException where iOpeningHoursExceptionId in @exceptionIds";
            scopeInfo.Connection.Execute(sql, new { exceptionIds = list }, scopeInfo.Transaction);


            var openingHoursRepository = new OpeningHoursRepository();
            // The cache refresh uses the caller's openingHoursId, not values from the deleted
            // rows, so the caller must pass the parent the ids belong to.
            openingHoursRepository.UpdateCache(openingHoursId);
        }
        return true;
    }

}
