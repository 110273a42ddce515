/*
 * Holds the settings for three alert rules keyed "1" to "3", each rule's email template and the
 * alert configuration. Get reads the three tables and derives checkbox flags and a local send-time
 * string. Validate adds model errors and rewrites a bare hour in SendTimeHourString in place,
 * which Save then reads. Save nulls values whose checkbox is off and writes everything in one
 * transaction.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.SettingsAM
{
    public class SamAlertRulesModel
    {
        /// <summary>
        /// Validate and Save index the keys "1", "2" and "3" directly, so a dictionary missing one
        /// of them throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, SamAlertRule> Rules { get; set; }
        public Dictionary<string, tEmailTemplate> Notifications { get; set; }
        public SamAlertConfig Config { get; set; }
        public string SendTimeHourString {  get; set; }
        /// <summary>
        /// True when the rule had a positive AlertRoleId at load time; Save clears the role when
        /// this is false.
        /// </summary>
        public Dictionary<string, bool> AlertRoleEnabled { get; set; }
        public bool RepeatLastAlertAfterDaysEnabled { get; set; }
        public bool MaxDetectAgeDaysEnabled { get; set; }

        public SamAlertRulesModel()
        {
            Rules = new Dictionary<string, SamAlertRule>();
            Notifications = new Dictionary<string, tEmailTemplate>();
            AlertRoleEnabled = new Dictionary<string, bool>();
        }

        public static SamAlertRulesModel Get()
        {
            var ret = new SamAlertRulesModel();
            
            using (var sc = ConnectionScope.Get())
            {
                var rules = sc.Connection.Query<SamAlertRule>("select * from SamAlertRule", transaction: sc.Transaction);
                var templates = sc.Connection.Query<tEmailTemplate>("select * from tEmailTemplate where SamAlertRuleId is not null", transaction: sc.Transaction);
                
                // A rule id with no row gets a null entry, and SingleOrDefault throws if two rows
                // share an id or two templates share a rule id.
                for(var i = 1; i <= 3; i++)
                {
                    ret.Rules.Add(i.ToString(), rules.Where(x => x.id == i).SingleOrDefault());
                    ret.Notifications.Add(i.ToString(), templates.Where(x => x.SamAlertRuleId == i).SingleOrDefault());
                    ret.AlertRoleEnabled.Add(i.ToString(), rules.Where(x => x.id == i).SingleOrDefault().AlertRoleId > 0);
                }

                ret.Config = sc.Connection.Query<SamAlertConfig>("select * from SamAlertConfig", transaction: sc.Transaction).SingleOrDefault();
                ret.SendTimeHourString = ret.Config.SendTimeHour.GetLocalSendingTimeString();
                // A positive stored value turns the checkbox on, while null or zero leaves it off.
                ret.RepeatLastAlertAfterDaysEnabled = ret.Config.RepeatLastAlertAfterDays > 0;
                ret.MaxDetectAgeDaysEnabled = ret.Config.MaxDetectAgeDays > 0;
            }

            return ret;
        }

        public void Validate(ModelStateDictionary state)
        {
            if (Rules["1"].Active && Config.CheckingDetectPeriod <= 0)
            {
                state.AddModelError("Config.CheckingDetectPeriod", Localization.EnterPositiveNumericValue);
            }

            // Rule 2 is checked only when rule 1 is active as well, and rule 3 only when all three
            // are, so the rules form a chain.
            if (Rules["1"].Active && Rules["2"].Active)
            {
                // The null test is needed because a null nullable compared with <= 0 evaluates to
                // false.
                if (Rules["2"].AlertAfterDays <= 0 || Rules["2"].AlertAfterDays == null)
                {
                    state.AddModelError("Rules[2].AlertAfterDays", Localization.EnterPositiveNumericValue);
                }
            }

            if (Rules["1"].Active && Rules["2"].Active && Rules["3"].Active)
            {
                if (Rules["3"].AlertAfterDays <= 0 || Rules["3"].AlertAfterDays == null)
                {
                    state.AddModelError("Rules[3].AlertAfterDays", Localization.EnterPositiveNumericValue);
                }
            }

            // A bare hour becomes a time string: "7" turns into "7:00" and passes the parse below,
            // while "25" turns into "25:00" and fails it.
            if (int.TryParse(SendTimeHourString, out var hours) && hours >= 0)
            {
                SendTimeHourString = hours + ":00";
            }

            // Only whether the text parses matters: the parsed value is discarded, and the result
            // depends on the current culture.
            if (!(DateTime.TryParse(SendTimeHourString, out var temp)))
            {
                state.AddModelError("SendTimeHourString", Localization.EnterValidTime);
            }

            if (RepeatLastAlertAfterDaysEnabled)
            {
                // The test is negated so that null fails too, not only zero or negative values.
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

            if (!RepeatLastAlertAfterDaysEnabled)
            {
                Config.RepeatLastAlertAfterDays = null;
            }

            if (!MaxDetectAgeDaysEnabled)
            {
                Config.MaxDetectAgeDays = null;
            }

            using (var sc = ConnectionScope.Get())
            {
                // One transaction spans all rule, template and config updates, so a failure in any
                // of them leaves the stored settings unchanged.
                sc.BeginTransaction();

                try
                {
                    for (var i = 1; i <= 3; i++)
                    {
                        // A role counts only when its checkbox is on and its id is positive;
                        // otherwise the column is written as null.
                        if (AlertRoleEnabled[i.ToString()] == false || Rules[i.ToString()].AlertRoleId <= 0)
                        {
                            Rules[i.ToString()].AlertRoleId = null;
                        }

                        sc.Connection.Update(Rules[i.ToString()], transaction: sc.Transaction);
                        // Only the subject and body of the rule's template change, and the row is
                        // matched by SamAlertRuleId rather than by template id.
                        sc.Connection.Execute(@"
                            update tEmailTemplate
                            set mSubject = @Subject,
                            mTextBody = @Message
                            where SamAlertRuleId = @ruleId;", new { ruleId = i, Subject = Notifications[i.ToString()].mSubject, Message = Notifications[i.ToString()].mTextBody }, transaction: sc.Transaction);
                    }

                    // Without a where clause, every SamAlertConfig row receives these values.
                    sc.Connection.Execute(@"
                        update SamAlertConfig
                        set CheckingDetectPeriod = @CheckingDetectPeriod,
                        SendTimeHour = @SendTimeHour,
                        RepeatLastAlertAfterDays = @RepeatLastAlertAfterDays,
                        MaxDetectAgeDays = @MaxDetectAgeDays;", new { Config.CheckingDetectPeriod, Config.SendTimeHour, Config.RepeatLastAlertAfterDays, Config.MaxDetectAgeDays }, transaction: sc.Transaction);
                    
                    sc.CommitTransaction();
                } catch (Exception) 
                { 
                    // Rolls back and then rethrows with a bare throw, so the caller sees the
                    // original exception with its stack trace.
                    sc.RollbackTransaction();
                    throw; 
                }
            }
        }

        public bool ShowWarningForNoSenderOrSmtp()
        {
            // The warning only applies while the first rule in Rules is active.
            if (!Rules.Values.ElementAt(0).Active)
            {
                return false;
            }

            using (var sc = ConnectionScope.Get())
            {
                var mimerexStandardSenderAddress = DbProperty.MimerexStandardSenderAddress;
                // No tSmtp row gives null and so triggers the warning, while more than one row
                // makes SingleOrDefault throw.
                var smtpAddress = sc.Connection.Query<string>("select sSmtpAddress from tSmtp", transaction: sc.Transaction).SingleOrDefault();

                return string.IsNullOrEmpty(mimerexStandardSenderAddress) || string.IsNullOrEmpty(smtpAddress);
            }
        }
    }
}
