/*
 * Loads one opening-hours record for editing and builds the two drop-down lists its edit form
 * shows. GetOpeningHour reads the record from tOpeningHours inside a ConnectionScope. Each list
 * property opens its own scope and runs its query on every read, so repeated access queries the
 * database again. Both lists begin with an empty-valued entry, and they mark as selected the row
 * whose id equals the inherited BankHolidayRegionId or TimeZoneId.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Mimerex.WebApp.Models.OpeningHours
{
    public class OpeningHourEditModel : tOpeningHours
    {
        /// <summary>
        /// An id of 0 skips the query and returns a blank new model for creating a record. For a
        /// nonzero id with no matching row, SingleOrDefault returns null, so callers must check the
        /// result.
        /// </summary>
        public static OpeningHourEditModel GetOpeningHour(int id)
        {
            OpeningHourEditModel result = new OpeningHourEditModel();

            using (var conScope = ConnectionScope.Get())
            {
                if (id != 0)
                {
                    result = conScope.Connection.Query<OpeningHourEditModel>(@" select * from tOpeningHours where iOpeningHoursId = @OpeningHourId", new
                    {
                        OpeningHourId = id
                    }, transaction: conScope.Transaction).SingleOrDefault();
                }
            }

            return result;
        }

        public IEnumerable<SelectListItem> BankHolidaysRegions
        {
            get
            {
                using (var conScope = ConnectionScope.Get())
                {
                    var bankHolidaysRegions = new List<SelectListItem>();

                    var data = conScope.Connection.Query(@"select iBankHolidayRegionId id, sBankHolidayRegion value from tBankHolidayRegion",
                        transaction: conScope.Transaction);

                    // The empty value with text "-" lets the form submit no region; it is never
                    // marked selected.
                    bankHolidaysRegions.Add(new SelectListItem { Value = "", Text = "-" });
                    // A null BankHolidayRegionId selects nothing; a value of 3 selects only the
                    // row whose id is 3.
                    bankHolidaysRegions.AddRange(data.Select(bankHolidaysRegion => new SelectListItem() { Value = bankHolidaysRegion.id.ToString(), Selected = BankHolidayRegionId == null? false : BankHolidayRegionId == bankHolidaysRegion.id
                        , Text = bankHolidaysRegion.value.ToString() }));

                    return bankHolidaysRegions;
                }
            }
        }

        public IEnumerable<SelectListItem> TimeZones
        {
            get
            {
                using (var conScope = ConnectionScope.Get())
                {
                    var defRegionSid = DbProperty.DefaultTimeZone;
                    // FindSystemTimeZoneById throws if the stored default id is not a time zone
                    // known to the host system.
                    TimeZoneInfo defRegion = TimeZoneInfo.FindSystemTimeZoneById(defRegionSid);
                    string defRegionDisplayName = defRegion.DisplayName;

                    var timeZones = new List<SelectListItem>();

                    var data = conScope.Connection.Query(@"select id,uid,DisplayName from TimeZone order by DisplayName", transaction: conScope.Transaction);

                    // The empty-valued first entry stands for the default zone, showing its
                    // display name through the localized format string.
                    timeZones.Add(new SelectListItem { Value = "", Selected = false, Text = String.Format(Mimerex.WebApp.Resources.Localization.DefaultTimeZone, defRegionDisplayName) });
                    timeZones.AddRange(data.Select(timeZone => new SelectListItem() { Value = timeZone.id.ToString(),
                        Selected = TimeZoneId == null? false : TimeZoneId == timeZone.id, Text = timeZone.DisplayName}));

                    return timeZones;
                }
            }
        }
    }
}
