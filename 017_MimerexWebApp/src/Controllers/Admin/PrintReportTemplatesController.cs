/*
 * Serves the print report template list page and the partial views used to pick a template and
 * show a selected user or organization. Index sets the page navigation and help link, then renders
 * a new list model. The three partial actions override the class-level role check with a different
 * role list. The two transfer actions turn a JSON string into a PrintTemplateTransferObject. They
 * render the same detail partial and differ only in the ObjectClass they set.
 */
using System;

using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

using Mimerex.API.AM.Model.Print;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator,AssetAdministrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class PrintReportTemplatesController : Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;
        private const string IndexHelpUrl = "ui/administration/asset-management/print-report-templates";

        #region constructor

        /// <summary>
        /// The base constructor gets the "printReportTemplates" key and the admin app id, the same
        /// values the single-template controller uses.
        /// </summary>
        public PrintReportTemplatesController(ICommandsWrapperService commandsWrapperService) : base("printReportTemplates", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        #endregion

        public ActionResult Index()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.PrintReportTemplatesIndex, null, null);
            ViewBag.HelpUrl = Help.GetUrl(IndexHelpUrl);

            return View(new PrintReportTemplatesModel());
        }

        /// <summary>
        /// OverrideAuthorization sets aside the class-level roles, so this action is checked only
        /// against the roles listed here plus the AM module.
        /// </summary>
        [OverrideAuthorization, AccessAuthorize(Roles = "AnyAMRole, Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult SelectTemplate()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk, null, null);
            var model = new PrintReportTemplatesSelectModel();
            return PartialView("~/Views/PrintReportTemplates/_PrintReportTemplateSelect.cshtml", model);
        }

        [OverrideAuthorization, AccessAuthorize(Roles = "AnyAMRole, Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult TransferInnerSelectUser(string user, string type)
        {
            // Deserialization is not guarded, so malformed JSON throws out of the action. The type
            // value is passed to the view unchanged.
            var transferObject = JsonConvert.DeserializeObject<PrintTemplateTransferObject>(user);
            // The shared detail partial reads ObjectClass to know whether it is showing a user or
            // an organization.
            ViewBag.ObjectClass = "user";
            ViewBag.Type = type;
            return PartialView("~/Views/AM/Print/_PrintEditObjectDetail.cshtml", transferObject);
        }

        [OverrideAuthorization, AccessAuthorize(Roles = "AnyAMRole, Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult TransferOuterSelectOrganization(string org, string type)
        {
            // This mirrors the user action, with the organization JSON and the "organization"
            // object class.
            var transferObject = JsonConvert.DeserializeObject<PrintTemplateTransferObject>(org);
            ViewBag.ObjectClass = "organization";
            ViewBag.Type = type;
            return PartialView("~/Views/AM/Print/_PrintEditObjectDetail.cshtml", transferObject);
        }

    }
}
