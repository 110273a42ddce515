/*
 * Loads, deletes and saves opening-hours records with Dapper inside a ConnectionScope, and
 * refreshes the OpeningHoursRepository cache for each id deleted or saved. OpeningHoursModel only
 * wraps a fresh grid. OpeningHourModel adds the week schedule, the exceptions and an IsUsed flag
 * to a tOpeningHours row.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Resources;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.OpeningHours
{
    public class OpeningHoursModel
    {
        public OpeningHoursGrid Grid { get; set; }

        public OpeningHoursModel()
        {
            Grid = new OpeningHoursGrid();
        }
    }

    public class OpeningHourModel : tOpeningHours
    {
        public IEnumerable<tWeekOpeningHours> WeekOpeningHours { get; set; }

        public IEnumerable<tOpeningHoursException> OpeningHoursExceptions { get; set; }

        public bool IsUsed { get; set; }

        public static OpeningHourModel GetOpeningHour(int id)
        {
            // For id 0 this new, empty model is returned, with both collections left null.
            var obj = new OpeningHourModel();
            using (var ctx = ConnectionScope.Get())
            {
                if (id != 0)
                {
                    // SingleOrDefault yields null when no row matches. IsUsed comes from a
                    // subquery that gives 1 when any tSla row names this id.
                    obj = ctx.Connection.Query<OpeningHourModel>(
                        "select *, (select top 1 1 from tSla where liOpeningHoursId = @OpeningHourId) as IsUsed from tOpeningHours where iOpeningHoursId = @OpeningHourId", 
                        new { OpeningHourId = id }, ctx.Transaction).SingleOrDefault();

                    if (obj == null)
                    {
                        // A missing record becomes a placeholder whose name is the localized
                        // not-found text, with empty lists instead of null.
                        return new OpeningHourModel
                        {
                            sOpeningHours = Localization.RecordDoesNotExist,
                            WeekOpeningHours = new List<tWeekOpeningHours>(),
                            OpeningHoursExceptions = new List<tOpeningHoursException>()
                        };
                    }

                    obj.WeekOpeningHours = tWeekOpeningHours.GetWeekOpeningHoursForOpeningHours(id);
                    obj.OpeningHoursExceptions = tOpeningHoursException.GetOpeningHoursExceptionsForOpeningHours(id);
                }
            }
            return obj;
        }

        public static bool Delete(string ids)
        {
            var openingHourIds = Mimerex.API.Utils.StringExtensions.ToIntList(ids);
            // If parsing yields no ids, nothing is deleted and false is returned.
            if (openingHourIds.Count() == 0)
            {
                return false;
            }

            using (var ctx = ConnectionScope.Get())
            {
                // Dapper expands the id list into an IN list, so ids 3 and 5 delete those two
                // records, then their exception rows and week rows.
                ctx.Connection.Execute("delete from tOpeningHours where iOpeningHoursId in @openingHoursIds", new { openingHoursIds = openingHourIds }, ctx.Transaction);
                ctx.Connection.Execute("delete from tOpeningHoursException where liOpeningHoursId in @openingHoursIds", new { openingHoursIds = openingHourIds }, ctx.Transaction);
                ctx.Connection.Execute("delete from tWeekOpeningHours where liOpeningHoursId in @openingHoursIds", new { openingHoursIds = openingHourIds }, ctx.Transaction);

                var openingHoursRepository = new OpeningHoursRepository();
                foreach (var openingHourId in openingHourIds)
                {
                    // Each id is refreshed separately after its rows are gone.
                    openingHoursRepository.UpdateCache(openingHourId);
                }
            }
            return true;
        }

        public static bool CreateOrUpdate(OpeningHourEditModel model)
        {
            using (var ctx = ConnectionScope.Get())
            {
                // A nonzero id updates the existing row, while 0 inserts a new one.
                if (model.iOpeningHoursId != 0)
                {
                    ctx.Connection.Update<tOpeningHours>(model, ctx.Transaction);
                }
                else
                {
                    // Insert returns the new identity. It is written back to the model so that the
                    // cache refresh below and the caller both see the real id.
                    model.iOpeningHoursId = (int)ctx.Connection.Insert<tOpeningHours>(model, ctx.Transaction);
                }

                var openingHoursRepository = new OpeningHoursRepository();
                openingHoursRepository.UpdateCache(model.iOpeningHoursId);

                // Returns true whenever no exception is thrown.
                return true;
            }
        }
    }
}
