/*
 * Serves the administration screens for service-desk access rights, which can be opened from a
 * user, a role or a section. Index actions fill ViewBag with navigation commands and a help link,
 * then render a full view around a rights model. Create and edit actions share the _EditRights
 * partial. The posted edit validates the model according to its type before passing it to
 * SectionRight.AddOrUpdateRight. Successful writes answer Json(1), while failed validation
 * re-renders the partial so the client can show the errors in place.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Models.Admin.Rights;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.API.SD.Exceptions;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Actions without an attribute of their own, such as SectionRights, the GET EditRight and both
    /// ReplaceAllSectionRights overloads, depend on this role list. The other actions carry
    /// OverrideAuthorization together with their own lists.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator" + 
                             ", " + "SectionAdmin" + 
                             ", " + "SettingsManager", 
                             RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class RightsController : Mimerex.WebApp.Infrastructure.Controller
    {
		/// <summary>
		/// Builds the navigation command sets placed in ViewBag.Navigation by the index actions.
		/// </summary>
		private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// Passes an empty string and AppIds.Admin to the base controller and keeps the injected
        /// command service for later calls.
        /// </summary>
        public RightsController(ICommandsWrapperService commandsWrapperService)
            : base(string.Empty, AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator" + ", " + "SettingsManager" + ", " + "ContactManager",
            RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult UserRights(int userId)
        {
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.UserOrRoleRightsIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/user-rights");

            // UserRights and RoleRights share one view, and the boolean passed to RightsModel
            // decides which kind of id it receives: true here for a user id.
            return View("~/Views/Rights/Index.cshtml", new RightsModel(userId, true));
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator" + ", " + "SettingsManager",
            RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult RoleRights(int roleId)
        {
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.UserOrRoleRightsIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups/detail/group-rights");
            
            // Passing false makes RightsModel treat roleId as a role.
            return View("~/Views/Rights/Index.cshtml", new RightsModel(roleId, false));
        }

        public ActionResult SectionRights(int sectionId) 
        {
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SectionRightsIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/authorization");

            // Section rights use their own view and model, as well as the SectionRightsIndex
            // command set.
            return View("~/Views/Section/Rights.cshtml", new SectionRightsModel(sectionId));
        }

        public ActionResult EditRight(int id, int type)
        {
            // Loads the stored right by id. Its Type is then overwritten from the query, because
            // the same right can be edited from a section, a user or a role page.
            var right = EditRightsModel.GetRight(id);
            
            ViewBag.buttonLabel = Localization.Edit;
            // The int is cast without a range check. A value that matches no case below leaves
            // HelpUrl unset, but the partial still renders.
            right.Type = (TypeEnum)type;

            switch (right.Type) {
				case TypeEnum.Section: ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/authorization/edit-service-authorization"); break;
				case TypeEnum.User:    ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/user-rights/service-authorization"); break;
				case TypeEnum.Role:    ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups/detail/group-rights/service-authorization"); break;
			}

			return PartialView("~/Views/Rights/_EditRights.cshtml", right);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[OverrideAuthorization]
		[AccessAuthorize(Roles = "Administrator" + ", " + "SectionAdmin" + 
								 ", " + "SettingsManager" + ", " + "ContactManager", 
                               RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
		public ActionResult EditRight(EditRightsModel model) 
        {
			// The help link is chosen before validation, so a re-rendered partial keeps it.
			switch (model.Type) {
				case TypeEnum.Section: ViewBag.HelpUrl = model.iHdSectionRightsId == 0 ? Help.GetUrl("ui/administration/service-desk/service/detail/authorization/edit-service-authorization") :
																						 Help.GetUrl("ui/administration/service-desk/service/detail/authorization/edit-service-authorization");
																						 break; 
				case TypeEnum.User:    ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/user-rights/service-authorization"); break;
				case TypeEnum.Role:    ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups/detail/group-rights/service-authorization"); break;
			}

			// A section right needs at least one member: person ids, role ids or a member id. If
			// all are empty or zero, the right is rejected.
			if (model.Type == TypeEnum.Section && string.IsNullOrEmpty(model.PersonsIds) && string.IsNullOrEmpty(model.RolesIds) && model.SectionRightsMemberId == 0) {
				ModelState.AddModelError("SectionRightsMemberId", Localization.ChooseUserOrRole);
				
			} else if (model.Type == TypeEnum.User || model.Type == TypeEnum.Role) {
				if(string.IsNullOrEmpty(model.SectionIds)) {
				    // Rebuilds the model as an EditRightsUserOrRoleModel from the posted values,
				    // so the re-rendered partial receives that subtype.
				    model = new EditRightsUserOrRoleModel(model);
					ModelState.AddModelError("sectionsGrid", Localization.ChooseSection);
				}
			}

			// A RequesterRoleId of 0 means no requester role was chosen. CreateRight fills this
			// field with the role from GetRoleEveryone, so new forms pass this check unless the
			// user clears it.
			if (model.RequesterRoleId == 0) {
				if (model.Type == TypeEnum.User || model.Type == TypeEnum.Role) {
				    model = new EditRightsUserOrRoleModel(model);
				}
				ModelState.AddModelError("RequesterRoleId", Localization.ChooseRole);
			}

			// When SolverGroup is set on section and role rights, exactly one of Solver and
			// ExceptionalSolver must be true. Both true or both false adds an error. User rights
			// skip this check.
			if (model.SolverGroup) {
				if ((model.Type == TypeEnum.Section || model.Type == TypeEnum.Role)) {
					if ((model.Solver && model.ExceptionalSolver) || (!model.Solver && !model.ExceptionalSolver)) {
						ModelState.AddModelError("", Localization.RightsChangeSolverGroup);
					}
				}
			}

			// All checks above add their errors before this return, so the partial shows every
			// message at once.
			if (!ModelState.IsValid) {
				return PartialView("~/Views/Rights/_EditRights.cshtml", model);
			}

			try {
				SectionRight.AddOrUpdateRight(model, 0);
			}
			catch (Mimerex.API.SD.Exceptions.ValidationException exception) {
				ModelState.AddModelError(string.Empty, exception.Message);
				// A new section right (iHdSectionRightsId 0) is re-rendered through the view
				// resolved from the action name. All other rights use the shared partial.
				if (model.Type == TypeEnum.Section && model.iHdSectionRightsId == 0) {
					return PartialView(model);
				}
				
			    return PartialView("~/Views/Rights/_EditRights.cshtml", model);
			}

			// Json(1) is the success signal for client script. A view result means the form must
			// be shown again.
			return Json(1);
		}

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator" + ", " + "SectionAdmin" + 
		                         ", " + "SettingsManager" + ", " + "ContactManager",
                           RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
		public ActionResult DeleteRight(int rightId) 
		{
			// Deletes by id and answers Json(1) without inspecting any outcome.
			SectionRight.DeleteRight(rightId);

			return Json(1);
		}

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator" + ", " + "SectionAdmin" + 
		                         ", " + "SettingsManager" + ", " + "ContactManager",
                           RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult DeleteMultipleRights(string rightsIds) 
        {
            // The rightsIds string is handed over as received. SectionRight does the parsing.
            SectionRight.DeleteRights(rightsIds);

            return Json(1);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator" + ", " + "SectionAdmin" + 
		                         ", " + "SettingsManager" + ", " + "ContactManager",
                           RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
		public ActionResult CreateRight(int id, int type)
		{
			EditRightsModel right;
			// Type 1 is a section, 2 is a user, and any other value builds a role form. For
			// example, type 3 with id 7 sets liHdSectionRightsRoleId to 7.
			if (type == 1) {
			    // Section rights start from GetRight(0). User and role rights start from a new
			    // EditRightsUserOrRoleModel.
			    right = EditRightsModel.GetRight(0);
				ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/authorization/service-authorization");
				right.liHdSectionRightsHdSectionId = id;
			} else if (type == 2) {
			    right = new EditRightsUserOrRoleModel();
				right.IsPerson = true;
				ViewBag.HelpUrl = Help.GetUrl("ui/administration/users/detail/user-rights/service-authorization");
				right.liHdSectionRightsPersonId = id;
			} else {
			    right = new EditRightsUserOrRoleModel();
				ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups/detail/group-rights/service-authorization");
				right.liHdSectionRightsRoleId = id;
			}

			ViewBag.Heading = Localization.NewRight;
            // Opens the form with the role returned by GetRoleEveryone already chosen as the
            // requester role, which satisfies the RequesterRoleId check in the posted EditRight.
            right.RoleEveryone = EditRightsModel.GetRoleEveryone();
			right.RequesterRoleId = right.RoleEveryone;
			// Type is set from the raw int after the branch, so it matches the route the edit
			// action later switches on.
			right.Type = (TypeEnum)type;

			return PartialView("~/Views/Rights/_EditRights.cshtml", right);
		}

		[Require("multiSelectedSectionsIds")]
		public ActionResult ReplaceAllSectionRights(int sectionId, string multiSelectedSectionsIds = "")
		{
			var model = new Models.Rights.ReplaceAllRightsModel(sectionId);
            model.SectionsIds = multiSelectedSectionsIds;
            // An empty id list means the single-section page and its rewrite help link. A filled
            // list means the multi-edit help link. The POST action repeats this choice from the
            // model.
            ViewBag.HelpUrl = string.IsNullOrEmpty(multiSelectedSectionsIds) ?
																				Help.GetUrl("ui/administration/service-desk/service/detail/authorization/rewrite-service-authorization") :
				                                                                Help.GetUrl("ui/administration/service-desk/service/multi-edit/authorization");												
			return PartialView("~/Views/Rights/_ReplaceAllRights.cshtml", model);
		}

        [HttpPost]
		[ValidateAntiForgeryToken]
		[Require("ModelSectionId")]
		public ActionResult ReplaceAllSectionRights(Models.Rights.ReplaceAllRightsModel model)
		{
			ViewBag.HelpUrl = string.IsNullOrEmpty(model.SectionsIds) ? 
				Help.GetUrl("ui/administration/service-desk/service/detail/authorization/rewrite-service-authorization") :
				Help.GetUrl("ui/administration/service-desk/service/multi-edit/authorization"); 

			// A ModelSectionId of 0 means no section was chosen. Returning here stops before
			// SectionRight is called.
			if (model.ModelSectionId == 0)
			{
				ModelState.AddModelError("ModelSectionId", Localization.ChooseSection);
				return PartialView("~/Views/Rights/_ReplaceAllRights.cshtml", model);
			}

			try
			{
				// Passes the chosen section, the current section and the comma-free list as it
				// arrived in SectionsIds.
				SectionRight.ReplaceAllRights(model.ModelSectionId, model.SectionId, model.SectionsIds);
			}
			catch (Exception exception) 
			{
				ModelState.AddModelError("", exception.Message);
				return PartialView("~/Views/Rights/_ReplaceAllRights.cshtml", model);
			}

			return Json(1);
		}

        public ActionResult MultipleSectionsRightsDelete(string sectionsIds)
        {
            // A null or empty id string skips deletion, but the action still redirects to the
            // Sections index.
            if (!string.IsNullOrEmpty(sectionsIds))
            {
                SectionRight.DeleteRightsBySectionIds(sectionsIds);
            }
            
            return RedirectToAction("Index", "Sections");
        }
	}
}
