/*
 * Serves the admin pages for one received-message rule: its detail view, the create and edit
 * forms, saving a submitted form, and moving a rule one place up or down. Index loads a details
 * model, while Create and the GET Edit load an edit model, with Create asking for id 0. The POST
 * Edit first checks text lengths, then calls model.Validate, clears fields that belong to options
 * left off, saves through ReceivedMessageRule.CreateOrUpdate and redirects using model.id. MoveUp
 * and MoveDown pass a source and target position to ReceivedMessageRule.MoveRule and always answer
 * Json(1).
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.ReceivedMessageRules;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Access needs one of the three listed roles plus the SD module combination; the list
    /// controller for these rules leaves out SectionAdmin.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class ReceivedMessageRuleController : Mimerex.WebApp.Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// Passes the same "receivedMessageRules" key and Admin app id as
        /// ReceivedMessageRulesController.
        /// </summary>
        public ReceivedMessageRuleController(ICommandsWrapperService commandsWrapperService) : base("receivedMessageRules", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index(int ruleId)
        {
            ReceivedMessageRuleDetailsModel model = ReceivedMessageRuleDetailsModel.Get(ruleId);

            // Navigation commands for the detail page are set only when the loaded model has a
            // positive id; for id 0 or below the view gets none.
            if (model.id > 0)
                ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.CommandsForReceivedMessageRuleDetail, ruleId);

            ViewBag.HelpUrl = Mimerex.WebApp.Infrastructure.Help.GetUrl("ui/administration/service-desk/roles-messages/detail/");

            return View("~/Views/ReceivedMessageRule/Detail.cshtml", model);
        }

        public ActionResult Create()
        {
            // Id 0 yields the model for a new rule, shown through the same Edit view that editing
            // uses.
            ReceivedMessageRuleEditModel model = ReceivedMessageRuleEditModel.Get(0);

            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/roles-messages/create-roles-messages");

            return View("Edit", model);
        }

        public ActionResult Edit(int ruleId)
        {
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/roles-messages/detail/edit");

            return View(ReceivedMessageRuleEditModel.Get(ruleId));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(ReceivedMessageRuleEditModel model, bool isPopup)
        {
            // Each text field is capped at 255 characters; a null field passes, because ?.Length
            // gives null and null > 255 is false. These errors go into ModelState before Validate
            // runs.
            if (model.RuleName?.Length > 255)
                ModelState.AddModelError("RuleName", string.Format(Localization.StringMaxLength, string.Empty, 255));

            if (model.SubjectCondition?.Length > 255)
                ModelState.AddModelError("SubjectCondition", string.Format(Localization.StringMaxLength, string.Empty, 255));

            if (model.BodyCondition?.Length > 255)
                ModelState.AddModelError("BodyCondition", string.Format(Localization.StringMaxLength, string.Empty, 255));

            if (model.SenderCondition?.Length > 255)
                ModelState.AddModelError("SenderCondition", string.Format(Localization.StringMaxLength, string.Empty, 255));

            if (model.ReceiverCondition?.Length > 255)
                ModelState.AddModelError("ReceiverCondition", string.Format(Localization.StringMaxLength, string.Empty, 255));

            if (model.MailTo?.Length > 255)
                ModelState.AddModelError("MailTo", string.Format(Localization.StringMaxLength, string.Empty, 255));

            if (model.MailSubject?.Length > 255)
                ModelState.AddModelError("MailSubject", string.Format(Localization.StringMaxLength, string.Empty, 255));

            // On failure the form is shown again with the popup flag, the submit-only commands and
            // NoNav set.
            if (!model.Validate(ModelState))
            {
                ViewBag.isPopup = isPopup;
                ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                ViewBag.NoNav = true;

                // Id 0 marks a new rule, so it gets the same help page as Create.
                if (model.id == 0)
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/roles-messages/create-roles-messages");
                else
                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/roles-messages/detail/edit");

                return View(model);
            }

            // With sending turned off, the mail recipient, subject and text are set to null so
            // leftover form values are not saved.
            if (!model.SendMessage)
            {
                model.MailTo = null;
                model.MailSubject = null;
                model.MailText = null;
            }
            // With moving turned off, the target section is set to null for the same reason.
            if (!model.MoveRequestToService)
            {
                model.MoveToSectionId = null;
            }

            // Both redirects below read model.id after this call.
            ReceivedMessageRule.CreateOrUpdate(model);

            // In popup mode the redirect goes to PopupEmpty with the rule id and the return type
            // "receivedMessageRule" in place of the detail page.
            if (isPopup)
                return RedirectToAction("Index", "PopupEmpty", new { id = model.id, returnType = "receivedMessageRule" });

            return RedirectToAction("Index", "ReceivedMessageRule", new { ruleId = model.id });
        }

        public ActionResult MoveUp(int position)
        {
            // Moves the rule at this position to the one before it; position 3 becomes 2, and
            // position 0 passes -1 because no bounds are checked here.
            ReceivedMessageRule.MoveRule(position, position - 1);
            return Json(1);
        }

        public ActionResult MoveDown(int position)
        {
            // Moves the rule to the next position; position 3 becomes 4.
            ReceivedMessageRule.MoveRule(position, position + 1);
            return Json(1);
        }
    }
}
