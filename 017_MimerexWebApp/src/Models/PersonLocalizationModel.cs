/*
 * Loads the current person's locale id and time zone into a form model, offers both as dropdown
 * lists, and writes the chosen values back. The constructor reads the person row and builds both
 * lists from database queries. Execute runs the locale update and then the time zone update. Each
 * update gets old and new values from a single SQL OUTPUT clause and adds an audit record only
 * when they differ. Each list starts with a default entry ("0" for locale, " " for time zone),
 * which the updates store as null.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class PersonLocalizationModel
    {
        /// <summary>
        /// Null and 0 both mean the default locale; 0 is the value of the first entry in
        /// LocaleItems.
        /// </summary>
        public int? LocaleId { get; set; }
        public string UserTimeZone { get; set; }

        public IEnumerable<SelectListItem> LocaleItems { get; set; } = [];
        public IEnumerable<SelectListItem> TimeZoneItems { get; set; } = [];

        public PersonLocalizationModel()
        {
            // Building the model reads the person and then runs the list queries, so every
            // instance costs several database round trips.
            tPerson person = tPerson.Get(PersonPrincipal.CurrentPersonId);
            this.LocaleId = person.iPersonLocaleId;
            this.UserTimeZone = person.TimeZone;
            this.LocaleItems = BuildLocaleItems();
            this.TimeZoneItems = BuildTimeZoneItems();
        }

        /// <summary>
        /// Update person's localization and timeZone.
        /// If localization isn't set then system's locale will be used.
        /// If timeZone isn't set then system's timeZone will be used.
        /// </summary>
        public void Execute()
        {
            // These run in sequence, each in its own scope, so an exception in UpdateLocale means
            // UpdateTimeZone never runs.
            this.UpdateLocale();
            this.UpdateTimeZone();
        }



        /// <summary>
        /// Update person's locale.
        /// </summary>
        public void UpdateLocale()
        {
            using (var scope = ConnectionScope.Get())
            {
                // Both the "0" default entry and an unset value become null. For example, a posted
                // 0 clears iPersonLocaleId instead of storing 0.
                int? NewLocaleId = this.LocaleId == null || this.LocaleId == 0 ? null : this.LocaleId;
                // OUTPUT returns the person's id and name plus the deleted (old) and inserted
                // (new) locale in the same statement. QueryFirst throws if no row is returned.
                var updateResult = scope.Connection.QueryFirst(@"
                    UPDATE tPerson SET iPersonLocaleId = @NewLocaleId 
                    OUTPUT inserted.iPersonId, inserted.sPerson, deleted.iPersonLocaleId AS OldLocale, inserted.iPersonLocaleId AS NewLocale 
                    WHERE iPersonId = @PersonId", new { PersonId = PersonPrincipal.CurrentPersonId, NewLocaleId }, scope.Transaction);

                // This sits outside the try block below, so an exception here reaches the caller.
                PersonPrincipal.Current.LocalIdentity.RefreshPersonDetails();

                // Any exception raised while building or writing the audit record is swallowed, so
                // a logging failure does not surface to the caller.
                try
                {
                    // An audit record is written only when the value changed. For example, 3 to 3
                    // logs nothing, while null to 5 logs "Original value" null and "New value"
                    // "5".
                    if (updateResult != null && updateResult.OldLocale != updateResult.NewLocale)
                    {
                        List<KeyValuePair<string, string>> atrList = new List<KeyValuePair<string, string>>();

                        atrList.Add(new KeyValuePair<string, string>("Name", (string)updateResult.sPerson));
                        atrList.Add(new KeyValuePair<string, string>("ID", updateResult.iPersonId.ToString()));
                        atrList.Add(new KeyValuePair<string, string>("Property name", "iPersonLocaleId"));
                        atrList.Add(new KeyValuePair<string, string>("Original value", updateResult.OldLocale?.ToString()));
                        atrList.Add(new KeyValuePair<string, string>("New value", updateResult.NewLocale?.ToString()));

                        AuditLog.LogAuditRecord(AuditLog.MessageType.ModifiedObject, atrList, true);
                    }
                }
                catch (Exception) { }
            }
        }


        /// <summary>
        /// Update persons timeZone.
        /// </summary>
        public void UpdateTimeZone()
        {
            using (var scope = ConnectionScope.Get())
            {
                // Whitespace, including the " " value of the default time zone entry, is stored as
                // null.
                if (String.IsNullOrWhiteSpace(this.UserTimeZone))
                {
                    this.UserTimeZone = null;
                }

                dynamic updateResult = scope.Connection.QueryFirst(@"
                    UPDATE tPerson SET TimeZone = @UserTimeZone 
                    OUTPUT inserted.iPersonId, inserted.sPerson, deleted.TimeZone AS OldTimeZone, inserted.TimeZone AS NewTimeZone
                    WHERE iPersonId = @PersonId", new { PersonId = PersonPrincipal.CurrentPersonId, UserTimeZone }, scope.Transaction);

                // The in-memory person gets the new time zone directly, whereas the locale path
                // calls RefreshPersonDetails instead.
                PersonPrincipal.CurrentPerson.TimeZone = UserTimeZone;

                try
                {
                    if (updateResult != null && updateResult.OldTimeZone != updateResult.NewTimeZone)
                    {
                        List<KeyValuePair<string, string>> atrList = new List<KeyValuePair<string, string>>();

                        atrList.Add(new KeyValuePair<string, string>("Name", (string)updateResult.sPerson));
                        atrList.Add(new KeyValuePair<string, string>("ID", updateResult.iPersonId.ToString()));
                        atrList.Add(new KeyValuePair<string, string>("Property name", "TimeZone"));
                        atrList.Add(new KeyValuePair<string, string>("Original value", updateResult.OldTimeZone));
                        atrList.Add(new KeyValuePair<string, string>("New value", updateResult.NewTimeZone));

                        AuditLog.LogAuditRecord(AuditLog.MessageType.ModifiedObject, atrList, true);
                    }
                }
                catch (Exception) { }
            }
            return;
        }

        private IEnumerable<SelectListItem> BuildLocaleItems()
        {
            using (var scope = ConnectionScope.Get())
            {
                // Only enabled locales are listed, sorted by name. With buffered set, the rows are
                // read before the scope is disposed.
                IEnumerable<dynamic> availableLocales = scope.Connection.Query("select iLocaleId, sLocale from tLocale where bLocaleEnabled=1 order by sLocale", new { }, scope.Transaction, buffered: true, null, null);

                int defaultLocaleId = tLocale.GetDefaultDbLocaleId();
                // If the default id matches no row, FirstOrDefault returns null and String.Format
                // inserts an empty string into the label.
                string defaultLocale = (scope.Connection.Query<string>(@"SELECT sLocale FROM tLocale WHERE iLocaleId = @defaultLocaleId", new { defaultLocaleId }, scope.Transaction, true, null, null)).FirstOrDefault();

                // The default entry is preselected when LocaleId is 0 or null.
                List<SelectListItem> list = new List<SelectListItem>()
                {
                    new SelectListItem(String.Format(Resources.Localization.MIMEREXLanguage, defaultLocale), "0", LocaleId == 0 || LocaleId == null)
                };

                // An entry is selected when its id equals LocaleId. A null LocaleId matches none
                // of them.
                list.AddRange(availableLocales.Select(locale => new SelectListItem((string)locale.sLocale, ((int)locale.iLocaleId).ToString(), LocaleId == (int)locale.iLocaleId)));

                return list;
            }
        }





        private IEnumerable<SelectListItem> BuildTimeZoneItems()
        {
            using (var scope = ConnectionScope.Get())
            {
                string systemTimeZone = DbProperty.DefaultTimeZone;
                // FindSystemTimeZoneById throws TimeZoneNotFoundException if the stored default id
                // is not a known system zone.
                TimeZoneInfo systemTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(systemTimeZone);

                IEnumerable<dynamic> availableTimeZones = scope.Connection.Query("select uid, DisplayName from TimeZone order by DisplayName", new { }, scope.Transaction, buffered: true, null, null);

                // The " " value of the default entry is turned back into null by the whitespace
                // check in UpdateTimeZone.
                List<SelectListItem> list = new List<SelectListItem>()
                {
                    new SelectListItem(String.Format(Resources.Localization.DefaultTimeZone, systemTimeZoneInfo.DisplayName), " ", String.IsNullOrWhiteSpace(UserTimeZone))
                };

                // An entry is selected when its uid exactly equals UserTimeZone (case-sensitive
                // string equality).
                list.AddRange(availableTimeZones.Select(tz => new SelectListItem((string)tz.DisplayName,(string)tz.uid,UserTimeZone==(string)tz.uid )));

                return list;
            }
        }
    }


}
