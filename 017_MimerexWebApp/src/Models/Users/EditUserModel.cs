/*
 * EditUserModel adds form data for editing a person to tPerson. GetPerson loads one person with
 * the account name as Organization and that person's custom columns. Static helpers build select
 * lists for locales and time zones, and combo-box suggestions for profiles and managers. Each
 * helper opens its own ConnectionScope and passes its Transaction to every Dapper query.
 * SetProfileModel carries a person's id and name together with a second, model person.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Dapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Users
{
    public class EditUserModel : tPerson
    {
        /// <summary>A person imported from Active Directory (as SetPasswordModel tells it).</summary>
        public bool IsFromAd => !string.IsNullOrEmpty(sPersonAdGuid);

        public EditUserModel()
        {
            // Dapper builds rows through this constructor, and GetPerson uses it directly for id
            // 0. Both get the tPersonCust custom columns; GetPerson replaces them for a person it
            // loads.
            customCols = new CustomColumns(true, "tPersonCust");
        }

        public static EditUserModel GetPerson(int personId)
        {
            // when adding a new person, skip the DB query
            if (personId == 0)
            {
                return new EditUserModel();
            }

            using (var ci = ConnectionScope.Get())
            {
                // The LEFT JOIN keeps persons with no account, leaving Organization null. The
                // column alias Organization fills the property of that name. SingleOrDefault
                // throws if more than one row matches.
                var user = ci.Connection.Query<EditUserModel>(@"
                SELECT tPerson.*, tAccount.sAccount Organization FROM tPerson LEFT JOIN tAccount ON tAccount.iAccountId = tPerson.liAccountId WHERE iPersonId = @personId", new { personId }, ci.Transaction).SingleOrDefault();

                // Rebuilds the custom columns from personId, replacing the set made by the
                // constructor.
                user.customCols = new CustomColumns(personId, "tPersonCust");

                return user;
            }
        }

        public static IEnumerable<SelectListItem> GetAllEnabledLocalesSelectListItems(int? selectedLocaleId)
        {
            using (var ci = ConnectionScope.Get())
            {
                var cultures = ci.Connection.Query("select iLocaleId, sLocale from tLocale where bLocaleEnabled=1 order by sLocale", new { }, ci.Transaction);
                var myDefaultLocale = new List<SelectListItem>();
                var defaultLocaleId = tLocale.GetDefaultDbLocaleId();
                var defaultLocaleName = ci.Connection.Query<string>("SELECT sLocale FROM tLocale WHERE iLocaleId = @defaultLocaleId", new { defaultLocaleId }, ci.Transaction).FirstOrDefault();
                // This leading entry has an empty Value and a label naming the default locale. It
                // is never marked Selected, so a browser shows it when selectedLocaleId is null or
                // matches no enabled locale.
                myDefaultLocale.Add(new SelectListItem { Value = "", Text = string.Format(Localization.MIMEREXLanguage, defaultLocaleName) });

                myDefaultLocale.AddRange(from locale in cultures
                                         select new SelectListItem
                                         {
                                             // A null selectedLocaleId equals no row's iLocaleId,
                                             // so no row is selected.
                                             Selected = selectedLocaleId == locale.iLocaleId,
                                             Value = locale.iLocaleId.ToString(),
                                             Text = locale.sLocale
                                         });

                return myDefaultLocale;
            }
        }

        public static IEnumerable<SelectListItem> GetAllTimeZonesSelectListItems(string selectedTimeZone)
        {
            using (var ci = ConnectionScope.Get())
            {
                var tzDefaultName = DbProperty.DefaultTimeZone;
                // FindSystemTimeZoneById throws if the stored default id is not a system time
                // zone.
                var tzDefaultInfo = TimeZoneInfo.FindSystemTimeZoneById(tzDefaultName);
                var tzDefaultDisplayName = tzDefaultInfo.DisplayName;
                var myDefaultTimeZone = new List<SelectListItem>();
                var timeZones = ci.Connection.Query("select uid,DisplayName from TimeZone order by DisplayName", new { }, ci.Transaction);
                var timeZone = timeZones;

                // default time zone
                myDefaultTimeZone.Add(new SelectListItem { Value = " ", Text = string.Format(Localization.DefaultTimeZone, tzDefaultDisplayName) });
                // any other time zones
                myDefaultTimeZone.AddRange(from z in timeZone
                                           select new SelectListItem
                                           {
                                               // The default entry added above has a single space
                                               // as its Value. A null selectedTimeZone or an
                                               // unknown uid selects no row, so the default entry
                                               // shows.
                                               Selected = selectedTimeZone == z.uid,
                                               Value = z.uid,
                                               Text = z.DisplayName
                                           });

                return myDefaultTimeZone;
            }
        }

        /// <summary>
        /// The override makes the name required and gives it a localized display label.
        /// </summary>
        [Display(Name = "Person", ResourceType = typeof(Localization))]
        [Required]
        public override string sPerson { get; set; }

        public CustomColumns customCols { get; set; }

        public string Organization { get; set; }

        public static IEnumerable<dynamic> GetNewProfileComboBoxItems(string pattern = "")
        {
            using (var ci = ConnectionScope.Get())
            {
                // A null pattern becomes an empty string before it is sent to spPersonSearch as
                // @sample.
                if (pattern == null)
                {
                    pattern = "";
                }
                // The temp table's IDENTITY column records the order in which spPersonSearch
                // returns rows. The final SELECT can then join tPerson for PersonPortraitHash and
                // still keep that order. The @where fragment keeps only persons with ProfileValue
                // rows or with PersonBehaviorId 2 or 3. Guests are included.
                var query = @"
                CREATE TABLE #SuggestProfile
                (
                    PersonId INT,
                    PersonEmail NVARCHAR(255),
                    PersonEmail2 NVARCHAR(255),
                    DisplayLine1 NVARCHAR(MAX),
                    DisplayLine2 NVARCHAR(MAX),
                    DisplaySingleLine NVARCHAR(MAX),
                    [Order] int IDENTITY
                )

                INSERT INTO #SuggestProfile
                                    exec spPersonSearch @sample = @pattern, @accountId = NULL, @guest = 1, @personId = NULL, @where =' 
                                    AND p.iPersonId in
                                    (select PersonId iPersonId FROM ProfileValue
					                UNION select iPersonId from tPerson where PersonBehaviorId in (2,3))', @onlyCustomizableUsers=0

                SELECT
                S.PersonId,
                S.PersonEmail,
                S.PersonEmail2,
                S.DisplayLine1,
                S.DisplayLine2,
                S.DisplaySingleLine,
                PersonPortraitHash
                FROM #SuggestProfile S
                JOIN tPerson P ON S.PersonId = P.iPersonId
                ORDER BY S.[Order] ASC";
                var results = ci.Connection.Query(query, new { pattern }, ci.Transaction);

                return results;
            }
        }
        
        public static IEnumerable<dynamic> GetNewManagerComboBoxItems(int personId, string pattern = "", bool includeGuest = true)
        {
            using (var ci = ConnectionScope.Get())
            {
                if (pattern == null)
                {
                    pattern = "";
                }
                // includeGuest becomes 1 or 0 in the text. personId is written into the @where
                // fragment, which drops the person and anyone already their employee in
                // PersonManager. For example, with personId 7, an employee row with
                // ManagerPersonId 7 hides that employee.
                var query = $@"
                CREATE TABLE #SuggestManager
                (
                    PersonId INT,
                    PersonEmail NVARCHAR(255),
                    PersonEmail2 NVARCHAR(255),
                    DisplayLine1 NVARCHAR(MAX),
                    DisplayLine2 NVARCHAR(MAX),
                    DisplaySingleLine NVARCHAR(MAX),
                    [Order] int IDENTITY
                )

                INSERT INTO #SuggestManager
                                    exec spPersonSearch @sample = @pattern, @accountId = NULL, @guest = {(includeGuest ? 1 : 0)}, @personId = NULL, @where = '
                                    AND p.iPersonId in
                                    (SELECT iPersonId FROM tPerson WHERE iPersonId != {personId} AND NOT EXISTS(SELECT * FROM PersonManager WHERE EmployeePersonId = iPersonId AND ManagerPersonId = {personId}))'
                SELECT
                S.PersonId,
                S.PersonEmail,
                S.PersonEmail2,
                S.DisplayLine1,
                S.DisplayLine2,
                S.DisplaySingleLine,
                PersonPortraitHash
                FROM #SuggestManager S
                JOIN tPerson P ON S.PersonId = P.iPersonId
                ORDER BY S.[Order] ASC";
                var results = ci.Connection.Query(query, new { personId, pattern }, ci.Transaction);

                return results;
            }
        }

    }

    /// <summary>
    /// Holds the person being edited and a chosen model person. The int constructor loads the name
    /// through tPerson.Get; the parameterless one leaves every property at its default.
    /// </summary>
    public class SetProfileModel
    {
        public SetProfileModel()
        {
        }

        public SetProfileModel(int personId)
        {
            PersonId = personId;
            var person = tPerson.Get(personId);
            Name = person.sPerson;
        }

        public int PersonId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Neither constructor sets the model person fields.
        /// </summary>
        public int ModelPersonId { get; set; }
        public string ModelPersonName { get; set; }
    }
}
