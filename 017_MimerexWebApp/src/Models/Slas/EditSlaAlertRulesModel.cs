/*
 * Backs the form for editing one SLA alert rule. Get loads the tSlaAlertRule row and its person or
 * role receivers, then turns the stored hour values into signed "hh:mm" text with
 * ConvertDoubleToTime. IsCorrectTimeFormat and ConvertTimeToDouble handle entered text going the
 * other way. InitCurrentSlaRuleReceivers refreshes receiver names and portraits from the database.
 * AllRoles and SeverityList build dropdown options marked against the rule's current values.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Resources;
using Dapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json;

namespace Mimerex.WebApp.Models.Slas
{
    /// <summary>
    /// Extends the table row type with form-only state: text forms of the hour columns, the
    /// receiver list, and copies of values as they were at load time.
    /// </summary>
    public class EditSlaAlertRulesModel : tSlaAlertRule
    {
        public int? ReceiverId { get; set; }
        public int NotificationType { get; set; }

        public bool NotificationSendIndividually { get; set; } = false;
        public bool NotificationSendRepeat { get; set; } = false;

        public string SlaAlertFromEmail { get; set; }
        /// <summary>
        /// Copy of SlaAlertFromEmail as Get loaded it, set before any edit.
        /// </summary>
        public string oldSlaAlertFromEmail { get; set; }
        public List<SuggestUserOrGroupModel> SlaRuleReceivers { get; set; }
        /// <summary>
        /// JSON text of SlaRuleReceivers as Get loaded it, taken before any edit.
        /// </summary>
        public string oldSlaRuleReceivers { get; set; }
        /// <summary>
        /// Hour values are held as signed "hh:mm" text, for example 1.5 hours as "01:30". They are
        /// empty or null when the column has no value.
        /// </summary>
        public string InactiveHours { get; set; }
        public string FirstReaction { get; set; }
        public string Deadline { get; set; }
        public string InternalTarget { get; set; }
        public string Repeat { get; set; }
        public string Summary { get; set; }

        /// <summary>
        /// Every time field starts as empty text, so a new rule shows blank inputs.
        /// SlaRuleReceivers stays null here.
        /// </summary>
        public EditSlaAlertRulesModel()
        {
            InactiveHours = string.Empty;
            FirstReaction = string.Empty;
            Deadline = string.Empty;
            InternalTarget = string.Empty;
            Repeat = string.Empty;
            Summary = string.Empty;
        }

        public static EditSlaAlertRulesModel Get(int slaRuleId)
        {
            // Id 0 means a new rule, so nothing is read and the constructor defaults are returned.
            if (slaRuleId == 0)
            {
                return new EditSlaAlertRulesModel();
            }
            else
            {
                // Both queries run on this one scope and its transaction.
                using (var scope = ConnectionScope.Get())
                {
                    var slaCondition = scope.Connection.Query<EditSlaAlertRulesModel>(
                        @"SELECT id
      ,liSlaId
      ,liToRoleStringId
      ,liInactiveRoleStringId
      ,fInactiveHours
      ,fDeadlineExpireHours
      ,fRepeatEveryHours
      ,fSummarySendHour
      ,dSummaryLastSent
      ,InternalTargetExpireHours
      ,FirstReactionExpireHours
      ,TicketAlertSeverityId
      ,SendByEmail
  FROM tSlaAlertRule
  WHERE id = @id", new { id = slaRuleId }, transaction: scope.Transaction).SingleOrDefault();

                    // Each receiver row has either PersonId or RoleId. The query folds them into
                    // one Id, takes the name from the matching table, and sets IsPerson to 1 only
                    // when PersonId is present.
                    slaCondition.SlaRuleReceivers = scope.Connection.Query<SuggestUserOrGroupModel>(@"
select ar.id, ISNULL(ar.PersonId, ar.RoleId) Id, coalesce(p.sPerson,r.sRole) Name, CASE WHEN ar.PersonId IS NULL THEN 0 ELSE 1 END IsPerson, p.PersonPortraitHash
from SlaAlertRuleReceiver ar
left join tPerson p on p.iPersonId=ar.PersonId
left join tRole r on r.iRoleId=ar.RoleId where SlaAlertRuleId=@id", new { id = slaRuleId }, transaction: scope.Transaction).ToList();

                    foreach (var receiver in slaCondition.SlaRuleReceivers)
                    {
                        receiver.Portrait = new PortraitModel(receiver.Name, !string.IsNullOrEmpty(receiver.PersonPortraitHash), receiver.Id, PortraitModel.PortraitSizeEnum.Size20, isPerson: receiver.IsPerson);
                    }

                    // Keeps the receivers and the sender address as first loaded, next to the
                    // editable copies.
                    slaCondition.oldSlaRuleReceivers = JsonSerializer.Serialize(slaCondition.SlaRuleReceivers);
                    slaCondition.SlaAlertFromEmail = DbProperty.SlaAlert_FromEmail;
                    slaCondition.oldSlaAlertFromEmail = slaCondition.SlaAlertFromEmail;
                    // A null column prints as an empty string, which ConvertDoubleToTime turns
                    // into null. The double's ToString follows the current culture, so the
                    // converter accepts both ',' and '.' as the decimal mark.
                    slaCondition.InactiveHours = ConvertDoubleToTime(slaCondition.fInactiveHours.ToString());
                    slaCondition.FirstReaction = ConvertDoubleToTime(slaCondition.FirstReactionExpireHours.ToString());
                    slaCondition.Deadline = ConvertDoubleToTime(slaCondition.fDeadlineExpireHours.ToString());
                    slaCondition.InternalTarget = ConvertDoubleToTime(slaCondition.InternalTargetExpireHours.ToString());
                    slaCondition.Repeat = ConvertDoubleToTime(slaCondition.fRepeatEveryHours.ToString());

                    // The summary hour is nullable. When it is missing, the field is left empty
                    // instead of being formatted.
                    if (slaCondition.fSummarySendHour != null)
                        slaCondition.Summary = DateTimeExtensions.GetLocalSendingTimeString((double)slaCondition.fSummarySendHour);
                    else
                        slaCondition.Summary = "";

                    return slaCondition;
                }
            }
        }

        /// <summary>
        /// Replaces each entry of SlaRuleReceivers with the person or role row named by its Id and
        /// IsPerson, then rebuilds its portrait. SlaRuleReceivers must be non-null. QueryFirst
        /// throws when no matching row exists.
        /// </summary>
        public void InitCurrentSlaRuleReceivers()
        {
            using (var scope = ConnectionScope.Get())
            {
                for (int i = 0; i < SlaRuleReceivers.Count; i++)
                {
                    // Only one half of the UNION can return rows, because @isPerson enables either
                    // the tPerson branch or the tRole branch. The role branch has no portrait
                    // hash.
                    SlaRuleReceivers[i] = scope.Connection.QueryFirst<SuggestUserOrGroupModel>(@"
                SELECT p.iPersonId as Id, p.sPerson as Name, 1 as IsPerson, p.PersonPortraitHash FROM tPerson p WHERE p.iPersonId = @id AND @isPerson = 1
                UNION ALL
                SELECT r.iRoleId as Id, r.sRole as Name, 0 as IsPerson, null FROM tRole r WHERE r.iRoleId = @id AND @isPerson = 0", new { id = SlaRuleReceivers[i].Id, isPerson = SlaRuleReceivers[i].IsPerson }, transaction: scope.Transaction);

                    SlaRuleReceivers[i].Portrait = new PortraitModel(SlaRuleReceivers[i].Name, !string.IsNullOrEmpty(SlaRuleReceivers[i].PersonPortraitHash), SlaRuleReceivers[i].Id, PortraitModel.PortraitSizeEnum.Size20, isPerson: SlaRuleReceivers[i].IsPerson);
                }
            }
        }

        /// <summary>
        /// A fixed set of seven receiver options. The entry whose value equals liToRoleStringId is
        /// selected, and a null id becomes 0, so no entry is selected.
        /// </summary>
        public IEnumerable<SelectListItem> AllRoles
        {
            get
            {
                var items = new List<SelectListItem>()
                {
                    new SelectListItem() { Selected = liToRoleStringId.GetValueOrDefault() == 9, Value="9", Text=Localization.MainSolvers },
                    new SelectListItem() { Selected = liToRoleStringId.GetValueOrDefault() == 10, Value="10", Text=Localization.Managers },
                    new SelectListItem() { Selected = liToRoleStringId.GetValueOrDefault() == 11, Value="11", Text=Localization.RequestSolver },
                    new SelectListItem() { Selected = liToRoleStringId.GetValueOrDefault() == 99, Value="99", Text=Localization.SolverGroup },
                    new SelectListItem() { Selected = liToRoleStringId.GetValueOrDefault() == 12, Value="12", Text=Localization.Requester },
                    new SelectListItem() { Selected = liToRoleStringId.GetValueOrDefault() == 13, Value="13", Text=Localization.Approvers },
                    new SelectListItem() { Selected = liToRoleStringId.GetValueOrDefault() == 29, Value="29", Text=Localization.OtherReceivers }
                };

                return items;
            }
        }

        /// <summary>
        /// Accepts a whole number of hours, or hours:minutes with one optional leading '-' and
        /// minutes from 0 to 59. For example, "8" and "-3:05" pass, while "12:75", "1:2:3", null
        /// and empty fail.
        /// </summary>
        public static bool IsCorrectTimeFormat(string time)
        {
            if (!string.IsNullOrEmpty(time) && time.Contains(":"))
            {
                if (time.First() == '-')
                    time = time.Remove(0, 1);

                string[] timeParts = time.Split(':');
                if (timeParts.Length != 2 || !int.TryParse(timeParts[0], out int _) || !int.TryParse(timeParts[1], out int minutes) || minutes < 0 || minutes > 59)
                    return false;
            }
            else if (!int.TryParse(time, out int _))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns "h:mm" or whole-hour text into decimal hours: "1:30" gives 1 + 30/60 = 1.5, and
        /// "-2:15" gives -2.25. Bad input, including null or empty, throws FormatException, so a
        /// null result never comes back.
        /// </summary>
        public static double? ConvertTimeToDouble(string time)
        {
            if (!string.IsNullOrEmpty(time) && time.Contains(":"))
            {
                bool minus = false;
                if (time.First() == '-')
                {
                    time = time.Remove(0, 1);
                    minus = true;
                }

                string[] timeParts = time.Split(':');
                if (!int.TryParse(timeParts[0], out int hours) || !int.TryParse(timeParts[1], out int minutes))
                {
                    throw new FormatException("Incorrect time format.");
                }

                // Single-digit minutes are padded and parsed again. A negative value such as -5
                // becomes "0-5", which fails to parse and throws below.
                if (minutes < 10)
                    timeParts[1] = "0" + minutes.ToString();
                else if (minutes > 59)
                {
                    throw new FormatException("Incorrect time format.");
                }

                // "0:mm" parses as zero hours plus mm minutes, so TotalHours gives the fraction;
                // for example, 0:45 gives 0.75.
                if (!int.TryParse(timeParts[1], out int minutesCheck) || !TimeSpan.TryParse("0:" + minutesCheck.ToString(), out TimeSpan dbTimeMinutes))
                {
                    throw new FormatException("Incorrect time format.");
                }

                double hoursToAdd = dbTimeMinutes.TotalHours;
                // The sign applies to the whole value, so the minutes fraction counts in the same
                // direction as the hours.
                return minus ? (hours + hoursToAdd) * -1 : hours + hoursToAdd;
            }

            if (!int.TryParse(time, out int hoursNoTime))
            {
                throw new FormatException("Incorrect time format.");
            }

            return hoursNoTime;
        }


        /// <summary>
        /// Turns decimal-hour text into signed "hh:mm". For "1.5", the integer part is 1 and
        /// TimeSpan.FromHours(1.5) gives "01:30", so the result is "01:30". Whole numbers get
        /// ":00", so "7" gives "07:00". Null, empty or non-numeric text gives null.
        /// </summary>
        public static string ConvertDoubleToTime(string hours)
        {
            bool minus = false;

            if (!string.IsNullOrEmpty(hours))
            {
                if (hours.First() == '-')
                {
                    hours = hours.Remove(0, 1);
                    minus = true;
                }

                if (hours.Contains(",") || hours.Contains("."))
                {
                    var timeParts = hours.Split([',', '.']);

                    // Hours come from the integer part, not from the TimeSpan, because "hh" drops
                    // whole days. "30.5" formats as "06:30" there, but the result here is "30:30".
                    var outHours = int.Parse(timeParts[0]);

                    var ts = TimeSpan.FromHours(Convert.ToDouble(hours)).ToString(@"hh\:mm");

                    // Only the minutes are taken from the TimeSpan, then padded to two digits.
                    double minutes = int.Parse(ts.Split(':')[1]);
                    ts = minutes < 10 ? "0" + minutes.ToString() : minutes.ToString();

                    return (minus ? "-" : "") + (outHours < 10 ? "0" + outHours.ToString() : outHours.ToString()) + ":" + ts;
                }
                else if (int.TryParse(hours, out int hoursCorrect))
                    return (minus ? "-" : "") + (hoursCorrect < 10 ? "0" + hoursCorrect.ToString() : hoursCorrect.ToString()) + ":00";

                return null;
            }

            return null;
        }

        /// <summary>
        /// Reads the severity names for the current person's locale on every access. When the rule
        /// has no severity (0), the first row returned is preselected; First needs at least one
        /// row.
        /// </summary>
        public IEnumerable<SelectListItem> SeverityList
        {
            get
            {
                List<SelectListItem> items = new List<SelectListItem>();
                using (var scope = ConnectionScope.Get())
                {
                    var sevDb = scope.Connection.Query(@"
                    SELECT * FROM TicketAlertSeverityLoc WHERE LocaleId = @localeId", new { localeId = PersonPrincipal.CurrentPerson.LocaleId() }, transaction: scope.Transaction).ToList();

                    int severityNumber = sevDb.First().TicketAlertSeverityId;

                    foreach (var severity in sevDb)
                        items.Add(new SelectListItem() { Text = severity.TicketAlertSeverity, Value = severity.TicketAlertSeverityId.ToString(), Selected = (TicketAlertSeverityId == 0) ? (severity.TicketAlertSeverityId == severityNumber) : (severity.TicketAlertSeverityId == TicketAlertSeverityId) });
                }

                return items;
            }
        }
    }
}
