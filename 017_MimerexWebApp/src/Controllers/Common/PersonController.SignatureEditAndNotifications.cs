/*
 * Serves the pages where a person creates and edits email signatures and sets their own
 * notifications. Signature actions build a SignatureModel, put the heading, command bar and help
 * link into ViewBag, and either return JSON to ajax callers or render the shared EditSignature
 * view. Both edit actions read the signature's section links with Dapper and pass them to
 * CheckRightsForSignatureEdit before showing or saving anything. Notification actions hand the
 * model to its own Execute or to tHdSectionPerson. Several actions rethrow any exception as a
 * CustomHttpException with status 500 and the exception's message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using static Mimerex.WebApp.Infrastructure.Attributes.AccessAuthorizeAttribute;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.API.Common;
using NLog;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models.Commands;
using Dapper;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Mimerex.WebApp.Infrastructure.Controller
    {
        #region AddSignature

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = ModulesCombination.SD)]
        public ActionResult AddSignature()
        {
            // A fresh model gives the blank form; the GET also serves ajax callers, who get this
            // empty model as JSON.
            SignatureModel model = new SignatureModel();

            ViewBag.Heading = Resources.Localization.NewSignature;
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/signatures/add-signature");

            if (IsAjaxRequest)
                return Json(model);
            else
                return View("EditSignature", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = ModulesCombination.SD)]
        public ActionResult AddSignature(SignatureModel model)
        {
            // ViewBag values are set before validation so that a form shown again after failed
            // validation still has its help link and command bar.
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/signatures/add-signature");

            // A person who is only a requester always gets a personal signature, whatever type the
            // form posted.
            if (PersonPrincipal.CurrentPerson.IsOnlyRequester())
                model.SignatureType = SignatureModel.SignatureSettings.Personal;

            // Fills sectionsGrid.SelectedKeyValues from the posted grid; this must come before
            // Create, which takes those keys as the signature's sections.
            model.sectionsGrid.LoadSelected("sectionsGrid", null);

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            // An invalid model renders the same view with the posted values rather than
            // redirecting, so the user's input is kept.
            if (!model.Validate(this.ModelState))
                return View("EditSignature", model);

            try
            {
                model.Create(model.sectionsGrid.SelectedKeyValues);
                // After a successful save the browser is redirected, so a refresh does not post
                // the form again.
                return RedirectToAction("EmailSignatures", "Person");
            }
            catch (Exception ex)
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
        #endregion

        #region EditSignature

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = ModulesCombination.SD)]
        public ActionResult EditSignature(int signatureId)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/signatures/edit-signature");

            try
            {
                // Loads the stored signature; a failed load ends in the catch below and becomes a
                // 500.
                SignatureModel model = new SignatureModel(signatureId);

                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

                // Keeps only the section ids that are set, without duplicates: rows with
                // HdSectionId 3, 3 and null give {3}.
                IEnumerable<int> sectionsForSignature = GetListOfSectionsForSignature(signatureId).Where(s => s.HdSectionId.HasValue).Select(s => s.HdSectionId.Value).Distinct();

                if (!CheckRightsForSignatureEdit(model.Signature, sectionsForSignature))
                    return Forbid();

                // Pre-selects the linked sections. For example, {3, 7} adds the keys "3" and "7"
                // and selects SelectedService, while no links selects AllServices.
                model.sectionsGrid.SelectedKeyValues.AddRange(sectionsForSignature.Select(s => s.ToString()));
                if (model.sectionsGrid.SelectedKeyValues.Count > 0)
                    model.SignatureSectionType = SignatureModel.SignatureSettings.SelectedService;
                else
                    model.SignatureSectionType = SignatureModel.SignatureSettings.AllServices;

                ViewBag.Heading = Resources.Localization.EditSignature;
                if (IsAjaxRequest)
                    return Json(model);
                else
                    return View("EditSignature", model);
            }
            catch (Exception ex)
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Dapper's Query buffers rows by default, so the results are read before the scope is
        /// disposed and the caller may enumerate them more than once.
        /// </summary>
        private static IEnumerable<EmailSignatureHdSection> GetListOfSectionsForSignature(int signatureId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<EmailSignatureHdSection>(@"
                        SELECT * 
                        FROM EmailSignatureHdSection 
                        WHERE EmailSignatureId = @signatureId
                    ", new { signatureId }, scope.Transaction);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = ModulesCombination.SD)]
        public ActionResult EditSignature(SignatureModel model)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/signatures/edit-signature");

            // Rights are checked against the stored signature, loaded by the posted id, not
            // against the posted fields, so a changed owner in the form cannot pass the check.
            tEmailSignature originalSignature = new SignatureModel(model.Signature.iEmailSignatureId).Signature;
            IEnumerable<int> sectionsForSignature = GetListOfSectionsForSignature(model.Signature.iEmailSignatureId).Where(s => s.HdSectionId.HasValue).Select(s => s.HdSectionId.Value).Distinct();

            if (!CheckRightsForSignatureEdit(originalSignature, sectionsForSignature))
                return Forbid();

            // The grid selection is loaded only after the rights check, so a forbidden request
            // never reads it.
            model.sectionsGrid.LoadSelected("sectionsGrid", null);
            if (!model.Validate(this.ModelState))
                return View("EditSignature", model);

            try
            {
                model.Update(model.sectionsGrid.SelectedKeyValues);

                // A popup form is closed with an empty view; a full-page form goes back to the
                // signature list.
                if (model.Popup)
                    return View("PopupEmpty");
                else
                    return RedirectToAction("EmailSignatures", "Person");
            }
            catch (Exception ex)
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Person can edit signature if he
        /// a) owns it as a personal signature
        /// b) signature is a part of some section in which he is a section member
        /// or the signature is neither personal nor assigned to any section
        /// </summary>
        /// <param name="signature">Signature</param>
        /// <param name="sectionsForSignature">Ids of sections the signature is assigned to</param>
        /// <returns>True/ False</returns>
        private bool CheckRightsForSignatureEdit(tEmailSignature signature,
                                                 IEnumerable<int> sectionsForSignature)
        {
            // The owner field takes precedence over sections. A personal signature of person 5 is
            // editable only by person 5, even if it is also linked to sections.
            int personId = currentPersonService.GetCurrentPersonId();

            if (signature.liEmailSignaturePersonId.HasValue)
            {
                return signature.liEmailSignaturePersonId.Value == personId;
            }
            else if (sectionsForSignature.Any())
            {
                // One matching section is enough, and the check stops at the first section where
                // the person holds the EmailAccountManager role.
                return sectionsForSignature.Any(sectionId => PersonRights.IsSectionRoleMember(personId, sectionId, PersonRights.SectionRoles.EmailAccountManager));
            }
            else
            {
                // A signature with no owner and no section links is editable by anyone who reaches
                // this action.
                return true;
            }
        }
        #endregion

        #region Notifications
        public ActionResult Notifications()
        {
            var model = new PersonNotificationsModel();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/custom-notification-settings");

            return View(model);
        }
        #endregion Notifications

        #region NotificationsSettings
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Notifications(PersonNotificationsModel model)
        {
            // Execute applies the posted settings; there is no catch here, so its exceptions
            // propagate without being wrapped.
            model.Execute();
            
            // After saving, the user goes back to the general Settings page, not to this form.
            return RedirectToAction("Settings", "Person");
        }

        public ActionResult NotificationsSettings()
        {
            var model = new PersonNotificationsSettingsModel();

            ViewBag.HelpUrl = Help.GetUrl("ui/settings/custom-notification-settings/advanced-settings");

            return View(model);
        }

        public ActionResult EditNotification(int sectionId)
        {
            try
            {
                // A sectionId of zero or less is passed as null. For example, 0 becomes null and 4
                // stays 4.
                tHdSectionPerson model = tHdSectionPerson.GetNotification(sectionId <= 0 ? (int?)null : sectionId);

                ViewBag.HelpUrl = Help.GetUrl("ui/settings/custom-notification-settings/advanced-settings");

                // Returns a partial view, so the result is meant to be placed inside a page that
                // is already loaded.
                return PartialView("Notification", model);
            }
            catch (Exception ex)
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditNotification(tHdSectionPerson model)
        {
            try
            {
                tHdSectionPerson.Update(model);

                // Success returns an empty body; the caller learns the outcome only from the
                // status code.
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        #endregion NotificationsSettings
    }
}
