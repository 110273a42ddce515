/*
 * Serves the administration pages for groups and the JSON endpoints that the group and user
 * screens call. These cover viewing, creating, editing and deleting groups, and managing their
 * members and memberships. Most actions only check rights and then hand ids to static helpers such
 * as tRole, Role and Person, which do the actual work. Page actions also fill ViewBag with the
 * command bar from commandsWrapperService and a help link before rendering. Rights to a specific
 * group are checked with CanManipulateWithGroups or tRole.CanBeEdited; a failed check either
 * throws Forbidden or returns a JSON status code. The suggestion and lookup endpoints near the end
 * carry OverrideAuthorization and a parameterless AccessAuthorize in place of the class-level role
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Every action without its own OverrideAuthorization needs the Administrator or
    /// SettingsManager role plus the module combination named here.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class GroupController(ICommandsWrapperService commandsWrapperService) : Infrastructure.Controller("groups", AppIds.Admin)
    {
        /// <summary>
        /// Holds the primary-constructor parameter so every action can call SetCommands on it.
        /// </summary>
        private readonly ICommandsWrapperService commandsWrapperService = commandsWrapperService;

        public ActionResult Index(int id)
        {
            // An id of zero or below renders nothing, so a missing or new group never reaches
            // GroupDetailModel.Get.
            if (id > 0)
            {
                var model = GroupDetailModel.Get(id);
                // The group name from the loaded model goes into the command bar together with the
                // id.
                this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.GroupIndex, id, model.sRole);
                this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/groups/detail");
                return View(GroupDetailModel.Get(id));
            }

            return new EmptyResult();
        }

        public ActionResult Detail(int id)
        {
            if (id > 0)
            {
                // Returns the same detail model as Index, but as a partial view for embedding in
                // another page, with the same id guard.
                return PartialView("~/Views/Group/_Detail.cshtml", GroupDetailModel.Get(id));
            }

            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult Delete(string ids)
        {
            // The ids string goes to tRole.Delete unparsed, as the client sent it.
            tRole.Delete(ids);

            // After deleting, the user is sent to the Index of the Groups controller, which is the
            // list, not to this controller.
            return RedirectToAction("Index", "Groups");
        }

        public ActionResult Edit(int id)
        {
            var model = GroupEditModel.Get(id);

            // The extra permission check applies only to the Everyone group, recognised either by
            // its behavior id or by its flag; other groups open without it.
            if (model.RoleBehaviorId == (int)ERoleBehavior.Everyone || model.bRoleEveryone)
            {
                if (!PersonPrincipal.CurrentPerson.CanManipulateWithGroups(id))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
                }
            }

            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/groups/detail/edit");
            return View(model);
        }

        public ActionResult AddMembers(int roleId)
        {
            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            // The add-members dialog starts with only the target RoleId set; the chosen ids come
            // back in the POST overload.
            var model = new AddMembersModel { RoleId = roleId };
            this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/groups/detail/members/select-member");
            return PartialView("~/Views/Group/_AddMembers.cshtml", model);
        }

        [HttpPost]
        public ActionResult AddMembers(int roleId, string personsIds, string rolesIds)
        {
            this.ViewBag.HelpUrl = Help.GetUrl("ui/administration/groups/detail/members/select-member");
            // Adding members needs the edit right on the target group; both id lists are then
            // passed on as raw strings.
            if (!tRole.CanBeEdited(roleId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

            tRole.AddMembersToGroup(roleId, rolesIds, personsIds);

            return new EmptyResult();
        }

        public ActionResult Members(int id)
        {
            // The edit right is passed to the command bar, so its commands can depend on whether
            // this group may be edited.
            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.MembersIndex, tRole.CanBeEdited(id));
            this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/groups/detail/members");
            return View(new GroupMembersModel(id));
        }



        [HttpPost]
        public ActionResult DeleteMembers(int roleId, string rolesIds, string personsIds)
        {
            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.MembersIndex, tRole.CanBeEdited(roleId));
            // A refusal is reported as Json(0) instead of an exception, so the calling script can
            // tell it apart from success, which is 1.
            if (!PersonPrincipal.CurrentPerson.CanManipulateWithGroups(roleId))
                return Json(0);

            // The removal calls get only the id lists; roleId is used here only for the permission
            // check and the command bar. RolePersonIncluded_Reduce runs last, after both removals.
            tRole.RemoveUsersFromGroup(personsIds);
            tRole.RemoveRolesFromGroup(rolesIds);
            tRole.RolePersonIncluded_Reduce();

            return Json(1);
        }

        public ActionResult Membership(int? roleId, int? userId)
        {
            // One page serves both group and user membership; a missing roleId becomes 0 through
            // GetValueOrDefault.
            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.MembershipIndex, roleId.GetValueOrDefault());

            // Without a roleId the page is taken to be a user's membership, so the user help page
            // is linked.
            if (roleId != null)
                this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/groups/detail/membership");
            else
                this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/users/detail/membership");

            return View(new GroupMembershipModel(roleId.GetValueOrDefault(), userId.GetValueOrDefault()));
        }

        public ActionResult AddMembership(int? roleId, int? userId)
        {
            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            var model = new AddMembersModel() { RoleId = roleId.GetValueOrDefault(), UserId = userId.GetValueOrDefault() };
            // RoleId 0 means the dialog was opened from a user, so the user help page is chosen.
            this.ViewBag.HelpUrl = model.RoleId > 0 ? Help.GetUrl("ui/administration/groups/detail/membership/select-groups") : Help.GetUrl("ui/administration/users/detail/membership/select-group");
            return PartialView("~/Views/Group/_AddMembership.cshtml", model);
        }

        [HttpPost]
        public ActionResult AddMembership(int roleId, string rolesIds)
        {
            // Every listed group must be editable, or the whole request fails. For example, with
            // "3,7" where group 7 is not editable, Forbidden is thrown and nothing is added. An
            // empty list skips the check and still reaches AddGroupMembership.
            if (!string.IsNullOrEmpty(rolesIds) && rolesIds.ToIntList(',').Any(id => !tRole.CanBeEdited(id)))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

            tRole.AddGroupMembership(roleId, rolesIds);
            return Json(1);
        }

        [HttpPost]
        public ActionResult DeleteMembership(int? roleId, int? userId, string rolesIds)
        {
            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.MembershipIndex, roleId.GetValueOrDefault());
            // A non-administrator cannot strip memberships from an administrator. With a null
            // userId the lifted comparison is false, so the guard does not apply.
            if (userId > 0 && PersonRights.IsAdmin(userId.Value) && !PersonPrincipal.CurrentPerson.IsAdmin())
                return Json(0);

            bool someGroupsKept = false;
            // When removing groups from a group, the ids are first filtered by
            // CheckGroupsBeforeRemoving. A change in the string's length marks that some groups
            // were kept: for example "4,9" coming back as "4" sets someGroupsKept, and only "4" is
            // removed.
            if (roleId != null && roleId > 0)
            {
                var list = tRole.CheckGroupsBeforeRemoving(rolesIds);
                if (list.Length != rolesIds.Length)
                {
                    someGroupsKept = true;
                    rolesIds = list;
                }
            }

            var isDeleted = false;
            // When both ids are given, both branches run and the user branch's result overwrites
            // isDeleted.
            if (roleId != null && roleId != 0)
                isDeleted = tRole.RemoveGroupMembershipFrom(rolesIds);

            if (userId != null && userId != 0)
                isDeleted = tRole.RemoveUserMembershipFrom(userId.Value, rolesIds);

            // Kept groups take precedence: the answer is 0 even though the remaining groups were
            // removed. Otherwise 2 means nothing was removed and 1 means success.
            if (someGroupsKept)
                return Json(0);

            if (!isDeleted)
                return Json(2);

            return Json(1);
        }

        [HttpPost]
        public ActionResult AddMembershipForPerson(int userId, string rolesIds)
        {
            // Uses the same administrator guard as DeleteMembership. An empty group list is also
            // answered with 0 instead of an error.
            if (PersonRights.IsAdmin(userId) && !PersonPrincipal.CurrentPerson.IsAdmin())
                return Json(0);
            if (string.IsNullOrEmpty(rolesIds))
                return Json(0);
            // The comma-separated ids are parsed into integers before the person is added to each
            // group.
            Mimerex.API.Common.Person.AddToGroup(userId, rolesIds.ToIntList(','));
            return Json(1);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(GroupEditModel model, bool isPopup)
        {
            // The right is checked only for an existing group; a new group has iRoleId 0 and skips
            // it.
            if (model.iRoleId > 0 && !PersonPrincipal.CurrentPerson.CanManipulateWithGroups(model.iRoleId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDenied);
            }

            // The 255-character limit is added to ModelState by hand. A null name gives a null
            // length, which does not pass the comparison.
            if (model.sRole?.Length > 255)
            {
                this.ModelState.AddModelError(nameof(model.sRole), string.Format(Localization.StringMaxLength, string.Empty, 255));
            }

            // On invalid input the Edit view is re-rendered with the popup flags. The help link
            // depends on whether the group is being created (id 0) or edited.
            if (!this.ModelState.IsValid)
            {
                this.ViewBag.isPopup = isPopup;
                this.ViewBag.NoNav = true;
                this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                if (model.iRoleId == 0) this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/groups/create-group");
                else this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/groups/detail/edit");

                return View("~/Views/Group/Edit.cshtml", model);
            }

            tRole.CreateOrUpdate(model);

            // A popup is closed through the PopupEmpty page with type "group"; a normal page goes
            // to the group detail with the model's iRoleId.
            if (isPopup)
            {
                return RedirectToAction("Index", "PopupEmpty", new { id = model.iRoleId, type = "group" });
            }

            return RedirectToAction("Index", "Group", new { id = model.iRoleId });
        }

        /// <summary>
        /// Returns the helper's answer as a bare bool, for client-side checks before a delete is
        /// offered.
        /// </summary>
        public bool CanBeDeleted(int id)
        {
            var hasDeletionRight = tRole.CanBeDeleted(id);

            return hasDeletionRight;
        }

        /// <summary>
        /// Exposes the current person's right over a group as a bare bool for client scripts.
        /// </summary>
        public bool CanManipulateWithGroups(int roleId)
        {
            var result = PersonPrincipal.CurrentPerson.CanManipulateWithGroups(roleId);

            return result;
        }

        public ActionResult Create()
        {
            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            var model = new GroupEditModel();
            this.ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/groups/create-group");
            // Creation reuses the Edit view with a fresh model; the POST Edit treats an iRoleId of
            // 0 as a new group.
            return View("Edit", model);
        }




        /// <summary>
        /// Projde seznam skupin
        /// </summary>
        /// <param name="showMainGroup">filter, zda zahrnout rodicovskou skupinu alias hlavni</param>
        /// <param name="includeRegisteredUsers">filter, zda zahrnout skupinu registrovaných uživatelů</param>
        /// <param name="includeEveryone">filter, zda zahrnout skupinu everyone</param>
        [OverrideAuthorization]
        [AccessAuthorize]
        public JsonResult SuggestGroup(SuggestQueryModel model, bool person, int sectionId = 0, int requesterId = 0, int solverId = 0, int processId = 0, bool onlySolverGroup = false, bool isTemplate = false, bool checkRightsForGroups = false, bool showMainGroup = false, bool includeRegisteredUsers = false, bool includeEveryone = false)
        {
            // Model Type "suggestion" searches by text, "value" resolves already chosen ids back
            // to display entries, and any other type is answered with BadRequest.
            PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model, Array.Empty<Mimerex.Global.Performance.Models.AppOperationData>(), this);
            if (model.Type == "suggestion")
            {
                IEnumerable<dynamic> list;
                IEnumerable<dynamic> list_exceptional = Enumerable.Empty<dynamic>();

                // The single & evaluates both operands, giving the same result as &&. The sources
                // are tried in order: section solver groups when sectionId is non-zero and
                // onlySolverGroup is set, then process solver groups, then the general search.
                // Only the first two also fill the exceptional list.
                if (sectionId != 0 & onlySolverGroup)
                {
                    list = tRole.GetSectionSolverGroups(sectionId, requesterId, isTemplate, model.Query);
                    list_exceptional = tRole.GetSectionExceptionalSolverGroups(sectionId, requesterId, isTemplate, model.Query);
                }
                else if (processId != 0)
                {
                    list = tRole.GetSolverGroupsForProcess(processId, model.Query);
                    list_exceptional = tRole.GetExceptionalSolverGroupsForProcess(processId, model.Query);
                }
                else
                {
                    list = tRole.GetSuggestedGroups(model.Query, checkRightsForGroups, includeRegisteredUsers, includeEveryone);
                }

                var returnValue = new List<SuggestUserOrGroupModel>();
                // The main group is a synthetic entry with id 0 and the localized name, placed
                // first in the results.
                if (showMainGroup)
                {
                    returnValue.Insert(0, new SuggestUserOrGroupModel(
                        0,
                        Localization.Main2,
                        string.Empty
                    ));
                }

                returnValue.AddRange(SuggestUserOrGroupModel.GetSuggestions(list, list_exceptional, showMainGroup));

                return Json(returnValue);
            }
            else if (model.Type == "value")
            {
                var returnValue = new List<SuggestUserOrGroupModel>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // The query is split on the first character of Delimiter, and Int32.Parse
                    // throws on any part that is not a number. For example, "0,12" with
                    // showMainGroup yields the main entry and then group 12. An id of 0 without
                    // showMainGroup, or any negative id, is skipped.
                    var array = model.Query.Split(model.Delimiter[0]);
                    foreach (var id in array)
                    {
                        int i = Int32.Parse(id);

                        if (showMainGroup && i == 0)
                        {
                            returnValue.Add(new SuggestUserOrGroupModel(
                                0,
                                Localization.Main2,
                                string.Empty
                            ));
                        }
                        else if (i > 0)
                        {
                            // An id that SuggestOne cannot resolve is left out silently.
                            // Exceptional solver groups are tagged "exceptional" so the client can
                            // show them differently.
                            var value = tRole.SuggestOne(i);
                            if (value != null)
                            {
                                if (!value.IsExceptionalSolverGroup)
                                {
                                    returnValue.Add(SuggestUserOrGroupModel.GetSuggestion(value));
                                }
                                else
                                {
                                    returnValue.Add(SuggestUserOrGroupModel.GetSuggestion(value, "exceptional"));
                                }
                            }
                        }
                    }
                }
                return Json(returnValue);
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
            }
        }

        /// <summary>
        /// Projde seznam osob dostupných pro odběr
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize]
        public JsonResult SuggestSubscribers(SuggestQueryModel model)
        {
            // The extra SQL condition limits suggested persons to those with at least one email
            // address, and groups are not filtered by the current person.
            return SuggestUsersOrGroups(model, "AND (p.sPersonEmail IS NOT NULL OR p.Email2 IS NOT NULL)", true);
        }

        /// <summary>
        /// Projde seznam osob dostupných pro odesílání sdíleného ze stránky nápovědy
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize]
        public JsonResult SharedViewSuggestRecipients(SuggestQueryModel model)
        {
            return SuggestUsersOrGroups(model);
        }


        /// <summary>
        /// Projde seznam osob dostupných jako úč asníci k požadavku (sla + email)
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize]
        public JsonResult SuggestRequestParticipants(SuggestQueryModel model, int ticketId)
        {
            // The condition keeps persons that have an email address, have SLA access to the
            // section of the given ticket, and have a non-null name. The section id is looked up
            // first and written into the fragment.
            return SuggestUsersOrGroups(model, $"AND (p.sPersonEmail IS NOT NULL OR p.Email2 IS NOT NULL)   \r\n                AND EXISTS(SELECT * FROM vSlaAccess WHERE vSlaAccess.liSlaAccessPersonId = p.iPersonId and vSlaAccess.liSlaAccessHdSectionId = {tHdTicket.GetSectionId(ticketId)})\r\n                AND p.sPerson IS NOT NULL ", true);

        }

        /// <summary>
        /// The where argument is a SQL fragment passed on to SuggestUserOrGroupModel.Suggest, and
        /// suggestAllGroups is passed along with it. Results are always for the current person.
        /// </summary>
        private JsonResult SuggestUsersOrGroups(SuggestQueryModel model, string where = null, bool suggestAllGroups = false)
        {
            if (model.Type == "suggestion")
            {
                IEnumerable<dynamic> array = SuggestUserOrGroupModel.Suggest(model.Query, where: where, personId: PersonPrincipal.CurrentPersonId, suggestAllGroups: suggestAllGroups);

                var list = new List<SuggestUserOrGroupModel>();

                // The tenant is shown beside each result only when more than one tenant exists;
                // with a single tenant it is null.
                var multipleDomains = MSEntraTenant.GetAll().Count() > 1;

                foreach (var value in array)
                {
                    var description = string.Empty;

                    if (value.IsPerson)
                    {
                        // A person's description joins the department, the account name and the
                        // first non-empty phone with "; ". For example, department "IT" with an
                        // empty first phone and a second phone "200" gives "IT; 200".
                        var departments = new List<string>();
                        if (!string.IsNullOrEmpty(value.PersonDepartment))
                            departments.Add(value.PersonDepartment);

                        if (!string.IsNullOrEmpty(value.AccountName))
                            departments.Add(value.AccountName);

                        if (!string.IsNullOrEmpty(value.PersonPhone1))
                            departments.Add(value.PersonPhone1);
                        else if (!string.IsNullOrEmpty(value.PersonPhone2))
                            departments.Add(value.PersonPhone2);

                        description = string.Join("; ", departments);
                    }
                    else
                    {
                        description = value.Description;
                    }

                    // The same description fills two constructor arguments, and the portrait hash
                    // is passed only for persons.
                    list.Add(new SuggestUserOrGroupModel(
                        value.RecipientId,
                        value.RecipientName,
                        description,
                        value.IsPerson ? value.PersonPortraitHash : null,
                        string.Empty,
                        description,
                        value.IsPerson,
                        false,
                        multipleDomains ? value.Tenant : null
                    ));
                }

                return Json(list);
            }
            else if (model.Type == "value")
            {
                // For the "value" type this helper always answers with an empty list.
                var returnValue = new List<SuggestUserOrGroupModel>();
                return Json(returnValue);
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
            }
        }

        [OverrideAuthorization]
        [AccessAuthorize]
        public JsonResult GetGroupMembers(int groupId, int? ticketId)
        {
            // Members are limited to those the current person may read. With a ticket they are
            // further limited to members with an SLA in that ticket's section. The filters are
            // applied when the result is serialized.
            var result = Role.GetMembers(groupId, false)
                        .Where(m => PersonRights.CanReadPerson(PersonPrincipal.CurrentPersonId, m.iPersonId));

            if (ticketId.HasValue)
            {
                var sectionId = tHdTicket.GetSectionId(ticketId.Value);
                result = result.Where(m => tPerson.HasAnySla(m.iPersonId, sectionId));
            }

            // Each member becomes an object with portrait HTML at the 20-pixel size, a name and an
            // id.
            return Json(result.Select(m => new
            {
                imageTag = new PortraitModel(m.sPerson, !string.IsNullOrEmpty(m.PersonPortraitHash), m.iPersonId, PortraitModel.PortraitSizeEnum.Size20).GetHtml(),
                name = m.sPerson,
                id = m.iPersonId,
            }));
        }

        [OverrideAuthorization]
        [AccessAuthorize]
        public JsonResult IsMemberGroup(int personId, int groupId)
        {
            // Loads the person's group ids, with false passed to GetGroupMembership, and checks
            // whether the given group is among them.
            var result = Mimerex.API.Common.Person.GetGroupMembership(personId, false).Contains(groupId);
            return Json(new { result });
        }

        [OverrideAuthorization]
        [AccessAuthorize]
        public JsonResult IsAnySolverGroup(int requesterId, int sectionId, bool isTemplate = false)
        {
            // The empty query lists all groups. The exceptional groups are looked up only when no
            // normal solver group is found.
            var result = tRole.GetSectionSolverGroups(sectionId, requesterId, isTemplate, "").Any()
                      || tRole.GetSectionExceptionalSolverGroups(sectionId, requesterId, isTemplate, "").Any();

            return Json(new { result });
        }


        [HttpPost]
        public bool AreSolvingRequests(string ids)
        {
            // The comma-separated ids are parsed into integers; the answer is true when any of
            // these requests is being solved by groups.
            var requestIds = ids.ToIntList(',');
            return Role.GetRequestIdsSolvingByGroups(requestIds).Any();
        }
    }
}
