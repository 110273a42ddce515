/*
 * Serves admin endpoints for class suggestions and for viewing, editing and deleting a person's or
 * role's access rights on nodes. Every action needs the AM module, and NodeSecurity, the posted
 * edit and the delete action also need one of three roles. Suggestions come from tblDict, either
 * by a free-text search or by turning delimiter-separated class ids back into names and icons. The
 * posted edit form is validated, normalised and passed to NodeSecurityRightModel.Execute, which
 * answers JSON 1 on success or the partial view with errors otherwise.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.Nodes;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class NodeController: Controller
    {
        /// <summary>
        /// Used only to build the navigation for the NodeSecurity page.
        /// </summary>
        private readonly ICommandsWrapperService commandsWrapperService;
        public NodeController(ICommandsWrapperService commandsWrapperService) : base("node", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        #region Member methods

        /// <summary>
        /// Suggests classes
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SuggestClassesAsync(SuggestClassModel model, bool computerOnly = false, CancellationToken cancellationToken = default)
        {
            // Type picks the mode: "suggestion" searches by text and "value" resolves known ids.
            // Any other value ends in the 400 error below.
            if (model.Type == "suggestion")
            {
                var suggest = tblDict.GetClassesWithTemplateSuggestion(model.Query, computerOnly);
                List<SuggestDictModel> suggests = new List<SuggestDictModel>();
                // Caps the reply at 50 entries. With 120 matches, only the first 50 in the order
                // given are returned.
                foreach (var rec in suggest.Take(50))
                {
                    suggests.Add(
                        new SuggestDictModel()
                        {
                            Id = rec.Id,
                            Name = rec.Name,
                            IconId = rec.IconId
                        }
                    );
                }
                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                // Splits on the first character of Delimiter only. For example, "3;7" with ";"
                // gives ["3","7"]. With a null Query the null-conditional skips the split, so
                // Delimiter is never read, and the guard below skips the loop.
                string[] lstSelClasses = model.Query?.Split(new[] { model.Delimiter[0] });
                List<SuggestDictModel> suggests = new List<SuggestDictModel>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    foreach (string selClassId in lstSelClasses)
                    {
                        // int.Parse throws on a blank or non-numeric segment, such as the middle
                        // of "3;;7". Ids that resolve to null are left out.
                        var selSuggest = await tblDict.GetSpecificClassSuggestionAsync(int.Parse(selClassId), cancellationToken);
                        if (selSuggest != null)
                        {
                            suggests.Add(
                                new SuggestDictModel()
                                {
                                    Id = selSuggest.Id,
                                    Name = selSuggest.Name,
                                    IconId = selSuggest.IconId
                                }
                            );
                        }
                    }
                }
                return Json(suggests);
            }
            throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
        }        

        [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager")]
        public ActionResult NodeSecurity(int personId, int roleId)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NodeSecurity);            

            // A roleId of 0 means the member is a person, so both the name and the help page come
            // from the person branch.
            var memberName = roleId == 0 ? tPerson.Get(personId).sPerson : tRole.GetById(roleId).sRole;
            var model = new NodeSecurityModel(personId, roleId, memberName);

            if (roleId == 0)
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/security-object");
            else
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups/detail/security-object");

            return View(model);
        }

        public ActionResult EditNodeSecurityRight(int id, int personId, int roleId)
        {
            var nodeAccessRight = NodeSecurityRightModel.Get(id, personId, roleId);
            // A positive personId selects the user help page, and anything else selects the group
            // page.
            ViewBag.HelpUrl = personId > 0 ? Help.GetUrl("ui/administration/users/detail/securityobject-authorization") : Help.GetUrl("ui/administration/groups/detail/security-object/securityobject-authorization");
            return PartialView("~/Views/Node/_EditNodeSecurityRights.cshtml", nodeAccessRight);
        }

        [HttpPost]
        [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager")]
        public ActionResult EditNodeSecurityRight(NodeSecurityRightModel model)
        {
            // Requires either a node id or a positive class id.
            if (!model.lintNodeId.HasValue && model.lintClassId.GetValueOrDefault() <= 0)
                ModelState.AddModelError("lintNodeId", Localization.FillInThisField);
            if (model.MemberId <= 0)
                ModelState.AddModelError("MemberId", Localization.FillInThisField);

            // Needs at least one of the five permission flags to be non-null. The error is
            // attached to bolRead.
            if (!model.bolRead.HasValue && !model.bolWrite.HasValue && !model.bolMove.HasValue && !model.bolDelete.HasValue && !model.CreateObj.HasValue) 
                ModelState.AddModelError("bolRead", Localization.SelectAtLeastOnePermission);                     

            if (ModelState.IsValid)
            {
                // Turns a zero or negative class id into null before Execute. For example, node 5
                // with class 0 is saved with class null.
                if (model.lintClassId <= 0)
                    model.lintClassId = null;

                NodeSecurityRightModel.Execute(model);
                // JSON 1 tells the client the save worked. An invalid model gets the form back
                // with its errors.
                return Json(1);
            }
            ViewBag.HelpUrl = model.IsPerson ? Help.GetUrl("ui/administration/users/detail/securityobject-authorization") : Help.GetUrl("ui/administration/groups/detail/security-object/securityobject-authorization");
            return PartialView("~/Views/Node/_EditNodeSecurityRights.cshtml", model);
        }

        [HttpPost]
        [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager")]
        public ActionResult DeleteNodeSecurityRight(string ids)
        {
            if (!string.IsNullOrEmpty(ids))
            {
                // ToArray parses every id before any delete runs, so "4,x" throws and nothing is
                // deleted.
                int[] splitedIds = ids.Split(',').Select(n => Convert.ToInt32(n)).ToArray();
                foreach (int id in splitedIds)
                {
                    ObjectRight.Delete(id, PersonPrincipal.CurrentPersonId);
                }
            }
            // Also returns 1 when ids is null or empty and nothing was deleted.
            return Json(1);
        }

        #endregion
    }
}
