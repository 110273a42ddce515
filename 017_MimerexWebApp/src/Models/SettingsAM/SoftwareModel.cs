/*
 * Loads, validates and saves the settings of three software alert rules, keyed "1" to "3", with
 * their email templates and the single alert configuration row. Get fills the model from the
 * database and derives the UI toggles and the send-time string from stored values. Validate checks
 * the posted form and also normalizes SendTimeHourString, which Save then converts back, so
 * Validate is expected to run first. Save writes rules, templates and configuration in one
 * transaction and, when anonymization is switched on, deletes stored external-object license data.
 * ShowWarningForNoSenderOrSmtp reports whether active alerts lack a sender address or SMTP server.
 */
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.WebApp.Models.SettingsAM
{
    public class SoftwareModel
    {
        /// <summary>
        /// Keyed by the rule id as a string ("1", "2", "3"); Notifications and AlertRoleEnabled use
        /// the same keys so entries for one rule line up.
        /// </summary>
        public Dictionary<string, SamAlertRule> Rules { get; set; }
        public Dictionary<string, tEmailTemplate> Notifications { get; set; }
        public SamAlertConfig Config { get; set; }
        public string SendTimeHourString { get; set; }
        public Dictionary<string, bool> AlertRoleEnabled { get; set; }
        public bool RepeatLastAlertAfterDaysEnabled { get; set; }
        public bool MaxDetectAgeDaysEnabled { get; set; }
        public bool AnonymizeM365LicenseExternalObjectAssignments { get; set; }
        public bool ExistsAnyExternalObjectLog { get; set; }

        public SoftwareModel()
        {
            Rules = new Dictionary<string, SamAlertRule>();
            Notifications = new Dictionary<string, tEmailTemplate>();
            AlertRoleEnabled = new Dictionary<string, bool>();
        }

        public static SoftwareModel Get()
        {
            var model = new SoftwareModel();

            using (var scope = ConnectionScope.Get())
            {
                var allRules = scope.Connection.Query<SamAlertRule>("select * from SamAlertRule", transaction: scope.Transaction);

                var allTemplates = scope.Connection.Query<tEmailTemplate>("select * from tEmailTemplate where SamAlertRuleId is not null", transaction: scope.Transaction);

                for (var i = 1; i <= 3; i++)
                {
                    // Each rule id 1 to 3 is matched to at most one rule and one template, and the
                    // role toggle is on only for a positive AlertRoleId; a null id compares as
                    // false.
                    model.Rules.Add(i.ToString(), allRules.Where(x => x.id == i).SingleOrDefault());
                    model.Notifications.Add(i.ToString(), allTemplates.Where(x => x.SamAlertRuleId == i).SingleOrDefault());
                    model.AlertRoleEnabled.Add(i.ToString(), allRules.Where(x => x.id == i).SingleOrDefault().AlertRoleId > 0);
                }

                model.Config = scope.Connection.Query<SamAlertConfig>("select * from SamAlertConfig", transaction: scope.Transaction).SingleOrDefault();

                model.SendTimeHourString = model.Config.SendTimeHour.GetLocalSendingTimeString();
                model.RepeatLastAlertAfterDaysEnabled = model.Config.RepeatLastAlertAfterDays > 0;
                model.MaxDetectAgeDaysEnabled = model.Config.MaxDetectAgeDays > 0;

                model.AnonymizeM365LicenseExternalObjectAssignments = DbProperty.Software_Licenses_AnonymizeExternalObjectAssignments;

                // "top 1 1" yields 1 when any external-object log row exists; with no rows the
                // scalar is null, which Dapper maps to 0, giving false.
                model.ExistsAnyExternalObjectLog = scope.Connection.ExecuteScalar<int>("select top 1 1 from LicHistLog where IsExternalObject=1", transaction: scope.Transaction) == 1;
            }

            return model;
        }

        /// <summary>
        /// Rules build on one another: rule 2's day count is checked only while rule 1 is active,
        /// and rule 3's only while rules 1 and 2 are both active.
        /// </summary>
        public void Validate(ModelStateDictionary state)
        {
            if (Rules["1"].Active)
            {
                if (Config.CheckingDetectPeriod <= 0)
                {
                    state.AddModelError("Config.CheckingDetectPeriod", Localization.EnterPositiveNumericValue);
                }
            }

            if (Rules["1"].Active && Rules["2"].Active)
            {
                // AlertAfterDays is nullable and a null value makes "<= 0" false, so null is
                // tested separately to report an empty field too.
                if (Rules["2"].AlertAfterDays <= 0 || (Rules["2"].AlertAfterDays == null))
                {
                    state.AddModelError("Rules[2].AlertAfterDays", Localization.EnterPositiveNumericValue);
                }
            }

            if (Rules["1"].Active && Rules["2"].Active && Rules["3"].Active)
            {
                if (Rules["3"].AlertAfterDays <= 0 || (Rules["3"].AlertAfterDays == null))
                {
                    state.AddModelError("Rules[3].AlertAfterDays", Localization.EnterPositiveNumericValue);
                }
            }

            // A bare hour such as "14" becomes "14:00" so DateTime.TryParse can read it; this
            // rewrites the property that Save converts later.
            if (int.TryParse(SendTimeHourString, out var hourOnlyNumber))
            {
                if (hourOnlyNumber >= 0)
                {
                    SendTimeHourString = hourOnlyNumber.ToString() + ":00";
                }
            }

            var areSendTimeHoursValid = DateTime.TryParse(SendTimeHourString, out var _);
            if (!areSendTimeHoursValid)
            {
                state.AddModelError("SendTimeHourString", Localization.EnterValidTime);
            }

            if (RepeatLastAlertAfterDaysEnabled)
            {
                // Written as a negated "> 0" so that a null day count, for which "> 0" is false,
                // also fails validation.
                if (!(Config.RepeatLastAlertAfterDays > 0))
                {
                    state.AddModelError("Config.RepeatLastAlertAfterDays", Localization.EnterPositiveNumericValue);
                }
            }

            if (MaxDetectAgeDaysEnabled)
            {
                if (!(Config.MaxDetectAgeDays > 0))
                {
                    state.AddModelError("Config.MaxDetectAgeDays", Localization.EnterPositiveNumericValue);
                }
            }
        }

        public void Save()
        {
            Config.SendTimeHour = SendTimeHourString.GetUtcSendingTimeDouble();

            // A disabled option is stored as null rather than its old number, which Get reads back
            // as the toggle being off.
            if (!RepeatLastAlertAfterDaysEnabled)
            {
                Config.RepeatLastAlertAfterDays = null;
            }

            if (!MaxDetectAgeDaysEnabled)
            {
                Config.MaxDetectAgeDays = null;
            }

            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                try
                {
                    for (var i = 1; i <= 3; i++)
                    {
                        // The role is dropped when its toggle is off or no positive role id was
                        // chosen, so the stored rule holds either a real role or null.
                        if (AlertRoleEnabled[i.ToString()] == false || Rules[i.ToString()].AlertRoleId == null || Rules[i.ToString()].AlertRoleId <= 0)
                        {
                            Rules[i.ToString()].AlertRoleId = null;
                        }

                        scope.Connection.Update(Rules[i.ToString()], scope.Transaction);

                        // Templates are updated by rule id rather than by template key, writing
                        // only subject and body from the posted notification.
                        scope.Connection.Execute(@"
                            update tEmailTemplate
                            set mSubject = @Subject,
                            mTextBody = @Message
                            where SamAlertRuleId = @ruleId;", new { ruleId = i, Subject = Notifications[i.ToString()].mSubject, Message = Notifications[i.ToString()].mTextBody }, scope.Transaction);
                    }

                    // The update has no WHERE clause and so applies to every SamAlertConfig row,
                    // consistent with Get reading the table as a single row.
                    scope.Connection.Execute(@"
                        update SamAlertConfig
                        set CheckingDetectPeriod = @CheckingDetectPeriod,
                        SendTimeHour = @SendTimeHour,
                        RepeatLastAlertAfterDays = @RepeatLastAlertAfterDays,
                        MaxDetectAgeDays = @MaxDetectAgeDays;",
                        new { Config.CheckingDetectPeriod, Config.SendTimeHour, Config.RepeatLastAlertAfterDays, Config.MaxDetectAgeDays }, scope.Transaction);

                    var anonymizeCheck = DbProperty.Software_Licenses_AnonymizeExternalObjectAssignments;
                    // Data is deleted only on a change from off to on; re-saving with
                    // anonymization already on, or turning it off, deletes nothing.
                    if (!anonymizeCheck && AnonymizeM365LicenseExternalObjectAssignments)
                    {
                        // Assignments are deleted first because they are found by joining to the
                        // external-object history items deleted next; all ExternalObject rows and
                        // external-object logs follow.
                        scope.Connection.Execute(@"delete a
from LicHistItemAssign a
	join tblLicHistItem i on i.intLicHistItemId=a.LicHistItemId
where i.ExternalObjectId is not null

delete tblLicHistItem where ExternalObjectId is not null
delete ExternalObject

delete LicHistLog where IsExternalObject=1", transaction: scope.Transaction);
                    }
                    DbProperty.Software_Licenses_AnonymizeExternalObjectAssignments = AnonymizeM365LicenseExternalObjectAssignments;

                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    // Any failure rolls back the rule, template, configuration and deletion
                    // statements together before the exception is rethrown.
                    scope.RollbackTransaction();
                    throw;
                }
            }
        }

        public bool ShowWarningForNoSenderOrSmtp()
        {
            // Only the first entry's Active flag decides whether the check runs; when it is off no
            // query is made and no warning is shown.
            var anyActive = Rules.Values.ElementAt(0).Active;
            if (!anyActive)
            {
                return false;
            }

            using (var scope = ConnectionScope.Get())
            {
                var senderAddress = DbProperty.MimerexStandardSenderAddress;
                var smtpAddress = scope.Connection.Query<string>("select sSmtpAddress from tSmtp", transaction: scope.Transaction).SingleOrDefault();

                // Either setting missing triggers the warning; with no tSmtp row SingleOrDefault
                // returns null, which counts as missing.
                return string.IsNullOrEmpty(senderAddress) || string.IsNullOrEmpty(smtpAddress);
            }
        }
    }
}
