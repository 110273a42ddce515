/*
 * Serves the admin pages for an SLA's alert rules: the rule list, the edit form for a new or
 * existing rule, saving a posted rule, removing rules and a sender-address dialog. The GET edit
 * actions derive form-only switches (notification type 1 to 4, individual or summary sending,
 * repeat) from which stored hour fields are non-null. The POST action reverses this. It validates
 * the text input for the chosen type, converts it to hours and clears the other types' fields.
 * Posted receivers are diffed against the previously stored list and handed to tSlaAlertRule as
 * comma-joined id strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Mimerex.API.Common;
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Models.Slas;
using Newtonsoft.Json;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(
        Roles = "Administrator,SectionAdmin,SettingsManager",
        RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class SlaAlertRulesController : Mimerex.WebApp.Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        public SlaAlertRulesController(ICommandsWrapperService commandsWrapperService)
            : base(string.Empty, AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        /// <summary>
        /// Builds the navigation commands for this SLA and renders the rule list from a model built
        /// from the same slaId.
        /// </summary>
        public ActionResult Index(int slaId)
        {
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.SlaAlertRulesIndex, slaId);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/detail/notice");
            return View(@"~/Views/SlaAlertRules/Index.cshtml", new SlaAlertRulesModel(slaId));
        }

        /// <summary>
        /// A new rule starts from Get(0) with inactivity type 1, individual sending and no repeat.
        /// The sender is prefilled from DbProperty.SlaAlert_FromEmail, and liSlaId ties the rule to
        /// its SLA.
        /// </summary>
        public ActionResult CreateRule(int slaId)
        {
            var model = EditSlaAlertRulesModel.Get(0);
            model.SlaAlertFromEmail = DbProperty.SlaAlert_FromEmail;
            model.liSlaId = slaId;
            model.NotificationType = 1;
            model.NotificationSendIndividually = true;
            model.NotificationSendRepeat = false;
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/detail/notice-notice");
            return PartialView(@"~/Views/SlaAlertRules/_Edit.cshtml", model);
        }

        public ActionResult EditRule(int ruleId)
        {
            var model = EditSlaAlertRulesModel.Get(ruleId);
            // The checks run from type 4 down to 1, so if several hour fields are set the
            // highest-numbered type wins; when all are null the form shows type 1.
            if (model.InternalTargetExpireHours != null)
            {
                model.NotificationType = 4;
            }
            else if (model.fDeadlineExpireHours != null)
            {
                model.NotificationType = 3;
            }
            else if (model.FirstReactionExpireHours != null)
            {
                model.NotificationType = 2;
            }
            else
            {
                model.NotificationType = 1;
            }
            // Individual sending is off only when a summary hour is stored and no repeat interval
            // is, e.g. fSummarySendHour 8 with fRepeatEveryHours null gives false; repeat is on
            // exactly when fRepeatEveryHours is non-null.
            model.NotificationSendIndividually = model.fSummarySendHour != null && model.fRepeatEveryHours == null ? false : true;
            model.NotificationSendRepeat = model.fRepeatEveryHours == null ? false : true;
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/detail/notice-notice");
            return PartialView(@"~/Views/SlaAlertRules/_Edit.cshtml", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditRule(EditSlaAlertRulesModel model, string ReceiverData)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/detail/notice-notice");
            // Only the input belonging to the selected type is checked; a null value reports
            // FillInThisField, otherwise IsCorrectTimeFormat decides. Any type outside 1 to 4
            // skips this check entirely.
            if (model.NotificationType == 1)
            {
                if (model.InactiveHours == null)
                {
                    ModelState.AddModelError("InactiveHours", Localization.FillInThisField);
                }
                else if (!EditSlaAlertRulesModel.IsCorrectTimeFormat(model.InactiveHours))
                {
                    ModelState.AddModelError("InactiveHours", Localization.InvalidFormat);
                }
            }
            else if (model.NotificationType == 2)
            {
                if (model.FirstReaction == null)
                {
                    ModelState.AddModelError("FirstReaction", Localization.FillInThisField);
                }
                else if (!EditSlaAlertRulesModel.IsCorrectTimeFormat(model.FirstReaction))
                {
                    ModelState.AddModelError("FirstReaction", Localization.InvalidFormat);
                }
            }
            else if (model.NotificationType == 3)
            {
                if (model.Deadline == null)
                {
                    ModelState.AddModelError("Deadline", Localization.FillInThisField);
                }
                else if (!EditSlaAlertRulesModel.IsCorrectTimeFormat(model.Deadline))
                {
                    ModelState.AddModelError("Deadline", Localization.InvalidFormat);
                }
            }
            else if (model.NotificationType == 4)
            {
                if (model.InternalTarget == null)
                {
                    ModelState.AddModelError("InternalTarget", Localization.FillInThisField);
                }
                else if (!EditSlaAlertRulesModel.IsCorrectTimeFormat(model.InternalTarget))
                {
                    ModelState.AddModelError("InternalTarget", Localization.InvalidFormat);
                }
            }
            // The repeat interval is required only when both repeating and e-mail sending are on.
            if (model.NotificationSendRepeat && model.SendByEmail)
            {
                if (model.Repeat == null)
                {
                    ModelState.AddModelError("Repeat", Localization.FillInThisField);
                }
                else if (!EditSlaAlertRulesModel.IsCorrectTimeFormat(model.Repeat))
                {
                    ModelState.AddModelError("Repeat", Localization.InvalidFormat);
                }
            }
            if (!model.NotificationSendIndividually && model.SendByEmail)
            {
                int hour;
                // A bare non-negative hour is normalised before parsing, e.g. "8" becomes "8:00";
                // other text, including "-1", goes to DateTime.TryParse unchanged.
                if (int.TryParse(model.Summary, out hour) && hour >= 0)
                {
                    model.Summary = hour + ":00";
                }
                if (model.Summary == null)
                {
                    ModelState.AddModelError("Summary", Localization.FillInThisField);
                }
                else if (!DateTime.TryParse(model.Summary, out DateTime summary))
                {
                    ModelState.AddModelError("Summary", Localization.InvalidFormat);
                }
            }
            // A summary sent by e-mail needs a sender address; the error key SenderAddressFilled
            // carries this separately from field errors.
            if (!model.NotificationSendIndividually
                && string.IsNullOrEmpty(model.SlaAlertFromEmail)
                && model.SendByEmail)
            {
                ModelState.AddModelError("SenderAddressFilled", Localization.RuleCanNotBeSaved);
            }


            // ReceiverData holds JSON objects without the enclosing brackets, so it is wrapped
            // into an array; an empty or null value yields "[]" and an empty list.
            var slaRuleReceivers = JsonConvert.DeserializeObject<List<SuggestUserOrGroupModel>>("[" + ReceiverData + "]");
            model.SlaRuleReceivers = slaRuleReceivers;

            // On any validation error the edit form is re-rendered with the posted receivers
            // already on the model, and nothing is saved.
            if (!ModelState.IsValid)
            {
                model.InitCurrentSlaRuleReceivers();
                return PartialView(@"~/Views/SlaAlertRules/_Edit.cshtml", model);
            }

            // Explicit receivers are kept only when liToRoleStringId is 29. Otherwise the list is
            // emptied, so every previously stored receiver falls into the inactive set below.
            if (model.liToRoleStringId != 29)
            {
                slaRuleReceivers = new List<SuggestUserOrGroupModel>();
            }

            // The chosen type's text is converted to hours and the other types' hour fields are
            // cleared. Types 2 to 4 also clear liInactiveRoleStringId, while type 1 keeps it.
            if (model.NotificationType == 1)
            {
                model.fInactiveHours = EditSlaAlertRulesModel.ConvertTimeToDouble(model.InactiveHours);
                model.FirstReactionExpireHours = null;
                model.fDeadlineExpireHours = null;
                model.InternalTargetExpireHours = null;
            }
            else if (model.NotificationType == 2)
            {
                model.fInactiveHours = null;
                model.FirstReactionExpireHours = EditSlaAlertRulesModel.ConvertTimeToDouble(model.FirstReaction);
                model.fDeadlineExpireHours = null;
                model.InternalTargetExpireHours = null;
                model.liInactiveRoleStringId = null;
            }
            else if (model.NotificationType == 3)
            {
                model.fInactiveHours = null;
                model.FirstReactionExpireHours = null;
                model.fDeadlineExpireHours = EditSlaAlertRulesModel.ConvertTimeToDouble(model.Deadline);
                model.InternalTargetExpireHours = null;
                model.liInactiveRoleStringId = null;
            }
            else if (model.NotificationType == 4)
            {
                model.fInactiveHours = null;
                model.FirstReactionExpireHours = null;
                model.fDeadlineExpireHours = null;
                model.InternalTargetExpireHours = EditSlaAlertRulesModel.ConvertTimeToDouble(model.InternalTarget);
                model.liInactiveRoleStringId = null;
            }

            // The repeat interval is stored only with repeat and e-mail both on; otherwise it is
            // cleared.
            if (model.NotificationSendRepeat && model.SendByEmail)
            {
                model.fRepeatEveryHours = EditSlaAlertRulesModel.ConvertTimeToDouble(model.Repeat);
            }
            else
            {
                model.fRepeatEveryHours = null;
            }

            // The summary hour is stored only in summary mode with e-mail, and that branch also
            // clears the repeat interval, so a saved rule never holds both.
            if (model.NotificationSendIndividually || !model.SendByEmail)
            {
                model.fSummarySendHour = null;
            }
            else
            {
                model.fRepeatEveryHours = null;
                if (!string.IsNullOrEmpty(model.Summary))
                {
                    model.fSummarySendHour = DateTimeExtensions.GetUtcSendingTimeDouble(model.Summary);
                }
                else
                {
                    model.fSummarySendHour = null;
                }
            }

            var inactiveSlaReceivers = new List<SuggestUserOrGroupModel>();
            var activeSlaReceivers = new List<SuggestUserOrGroupModel>();

            // Old and new receivers are matched on the pair Id and IsPerson. E.g. old {user 5,
            // group 5} and new {user 5, user 7} give inactive {group 5} and active {user 7}.
            // Without an old list, every current receiver is active.
            if (string.IsNullOrEmpty(model.oldSlaRuleReceivers))
            {
                inactiveSlaReceivers = new List<SuggestUserOrGroupModel>();
                activeSlaReceivers = slaRuleReceivers;
            }
            else
            {
                var oldSlaAlertReceivers = JsonConvert.DeserializeObject<List<SuggestUserOrGroupModel>>(model.oldSlaRuleReceivers);
                inactiveSlaReceivers = oldSlaAlertReceivers.Where(x2 => !slaRuleReceivers.Any(x1 => x1.Id == x2.Id && x1.IsPerson == x2.IsPerson)).ToList();
                activeSlaReceivers = slaRuleReceivers.Where(x1 => !oldSlaAlertReceivers.Any(x2 => x2.Id == x1.Id && x2.IsPerson == x1.IsPerson)).ToList();
            }

            // The ...Add strings are built from the inactive set and the ...Create strings from
            // the active set; each is a comma-joined id list such as "3,9", or empty.
            var UserReceiversAdd = string.Join(",", inactiveSlaReceivers.Where(x => x.IsPerson).Select(y => y.Id));
            var GroupReceiversAdd = string.Join(",", inactiveSlaReceivers.Where(x => !x.IsPerson).Select(y => y.Id));

            var UserReceiversCreate = string.Join(",", activeSlaReceivers.Where(x => x.IsPerson).Select(y => y.Id));
            var GroupReceiversCreate = string.Join(",", activeSlaReceivers.Where(x => !x.IsPerson).Select(y => y.Id));

            // This runs after the receiver diff, so turning e-mail off clears the role id only in
            // what is saved.
            if (!model.SendByEmail)
            {
                model.liToRoleStringId = null;
            }

            // Try to save
            try
            {
                // The duplicate check runs before saving. Success returns JSON 1 instead of a
                // view, and a duplicate re-renders the form with the AlreadyInDb error.
                if (tSlaAlertRule.RuleIsNotAlreadyInDatabase(model))
                {
                    tSlaAlertRule.CreateOrUpdate(model, UserReceiversAdd, GroupReceiversAdd, UserReceiversCreate, GroupReceiversCreate);
                    return Json(1);
                }

                ModelState.AddModelError("AlreadyInDb", Localization.AlreadyInDb);
                return PartialView(@"~/Views/SlaAlertRules/_Edit.cshtml", model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
                if (model.id == 0)
                {
                    return PartialView(model);
                }
                else
                {
                    return PartialView(@"~/Views/SlaAlertRules/_Edit.cshtml", model);
                }
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveRules(string rulesIds, int ruleSlaId)
        {
            // The id string is passed unchanged to tSla.RemoveRule and skipped when empty; in both
            // cases the browser is sent back to this SLA's rule list.
            if (!String.IsNullOrEmpty(rulesIds))
            {
                Mimerex.WebApp.Models.Database.tSla.RemoveRule(rulesIds);
            }

            return RedirectToAction("Index", "SlaAlertRules", new { slaId = ruleSlaId });
        }

        /// <summary>
        /// Only wraps the given address in a SlaAlertRuleSender for the _SetSender dialog; nothing
        /// is stored here.
        /// </summary>
        public ActionResult SetSender(string senderAddress)
        {
            var sender = new SlaAlertRuleSender();
            sender.SenderAddress = senderAddress;
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/detail/notice-notice/sender");
            return PartialView("_SetSender", sender);
        }
    }
}
