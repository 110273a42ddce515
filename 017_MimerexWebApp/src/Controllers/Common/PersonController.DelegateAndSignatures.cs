/*
 * Backs a person-picker autocomplete for choosing delegates and the pages for managing email
 * signatures. SuggestDelegate works in two modes: "suggestion" searches persons by typed text
 * within one account, and "value" turns a delimited string of person ids back into display
 * entries. Both modes answer with a JSON list of SuggestPersonModel. The signature actions render
 * the list and edit views, and delete a signature only after a rights check against the help-desk
 * sections it is linked to.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController
    {
        /// <summary>
        /// Any model.Type other than "suggestion" or "value" is answered with a BadRequest error.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SuggestDelegate(SuggestQueryModel model, int personId, int? accountId, CancellationToken cancellationToken)
        {
            // The linked token fires when either the action's token or the client's aborted
            // request cancels, so lookups stop in both cases.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);

            // A null, zero or negative account id returns JSON null rather than an empty list.
            if ((accountId ?? 0) <= 0)
                return Json(null);

            if (model.Type == "suggestion")
            {
                var persons = await GetDelegateComboBoxItemsAsync(model.Query, personId, accountId ?? 0, cancellationSource.Token);

                var suggests = new List<SuggestPersonModel>();

                // Items are dynamic, so their property names are bound at runtime; a null sAccount
                // becomes an empty string.
                foreach (dynamic person in persons)
                    suggests.Add(new SuggestPersonModel(
                        person.iPersonId,
                        person.sPerson,
                        (string.IsNullOrEmpty(person.sAccount) ? string.Empty : person.sAccount),
                        person.PersonPortraitHash,
                        person.sPersonEmail));

                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                var suggests = new List<SuggestPersonModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter splits, so Delimiter must be
                    // non-empty; "4,9" with "," gives ids 4 and 9. int.Parse throws on any empty
                    // or non-numeric piece, such as one left by a trailing delimiter.
                    var ids = model.Query.Split(model.Delimiter[0]);

                    foreach (string sId in ids)
                    {
                        // Each id is looked up one at a time, and ids that return null are
                        // skipped.
                        dynamic person = await tPerson.SuggestOneWithoutCustomAsync(int.Parse(sId), cancellationSource.Token);

                        if (person != null)
                            suggests.Add(new SuggestPersonModel(
                            person.PersonId,
                            person.sPerson,
                            (string.IsNullOrEmpty(person.sAccount) ? string.Empty : person.sAccount),
                            person.PersonPortraitHash,
                            person.sPersonEmail));
                    }
                }

                return Json(suggests);
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
            }
        }

        #region EMAIL SIGNATURES

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult EmailSignatures()
        {
            PersonSignatureModel model = new PersonSignatureModel();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.Signatures, null, null, null);
            ViewBag.HelpUrl = Help.GetUrl("ui/settings/signatures");

            return View(model);
        }
       
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult Signature()
        {
            SignatureModel model = new SignatureModel();

            return View(model);
        }
        
        [HttpPost]
        [ValidateAntiForgeryToken]
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult RemoveSignature(int signatureId)
        {
            try
            {
                SignatureModel signature = new SignatureModel(signatureId);
                // Collects the distinct non-null section ids linked to the signature; if the
                // rights check fails, Forbid is returned and nothing is removed.
                if (!CheckRightsForSignatureEdit(signature.Signature, GetListOfSectionsForSignature(signatureId).Where(s => s.HdSectionId.HasValue).Select(s => s.HdSectionId.Value).Distinct()))
                    return Forbid();
                signature.Remove();

                return new EmptyResult();
            }
            catch (Exception ex)
            {
                // Any exception, including one from the rights check, is rethrown as a 500 error
                // carrying the original message.
                throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
        #endregion

    }

}
