/*
 * Serves an asset object's detail page and the AJAX fragments that fill it: the full page, the
 * command bar, the header, the content of one tab, and the counts shown on tab badges. The
 * fragment actions first check the caller's read right on the node and stop with a Forbidden
 * result if it is missing. Next they replace a missing tab name with the object's default tab.
 * They then ask the injected detail, header or content services for a model and render a shared
 * partial view. The index action works differently: instead of refusing a caller without read
 * right, it redirects them elsewhere. The injected services are kept in fields and are the
 * controller's only state.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Object.Detail.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    /// <summary>
    /// Actions are reached as Object/{action}; the index action's "~/" routes replace this prefix
    /// instead of adding to it.
    /// </summary>
    [Route("Object/[action]")]
    [AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class ObjectDetailController : Controller
    {
        /// <summary>
        /// Loads the node for the commands action and supplies every tab count except the
        /// object-rules count.
        /// </summary>
        private IObjectService _objectService;
        private IObjectsService _objectsService;
        private IObjectRulesService _objectRuleService;
        private IObjectDetailService _objectDetailService;
        private IObjectDetailContentService _objectDetailContentService;
        private IObjectHeaderDetailService _objectHeaderDetailService;
        private ICurrentPersonService _currentPersonService;

        public ObjectDetailController(IObjectService objectService, IObjectsService objectsService, IObjectRulesService objectRuleService, IObjectDetailService objectDetailService, IObjectDetailContentService objectDetailContentService, IObjectHeaderDetailService objectHeaderDetailService, ICurrentPersonService currentPersonService)
            : base("objects", AppIds.AM)
        {
            _objectService = objectService;
            _objectsService = objectsService;
            _objectRuleService = objectRuleService;
            _objectDetailService = objectDetailService;
            _objectDetailContentService = objectDetailContentService;
            _objectHeaderDetailService = objectHeaderDetailService;
            _currentPersonService = currentPersonService;
        }

        #region Detail

        /// <summary>
        /// The class-level attribute requires an AM role, but this one names no roles and requires
        /// only the module; access to a given object is checked in the method body.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        [Route("~/Object/{id:int?}")]
        [Route("~/Object/Index/{id:int?}")]
        public async Task<ActionResult> IndexAsync(int? id, string tab = null, DetailTabMode tabMode = DetailTabMode.None, CancellationToken cancellationToken = default)
        {
            // A null id skips the rights check and the default-tab lookup, and is passed to the
            // model service unchanged.
            if (id != null)
            {
                // This action uses a synchronous check with the Read flag, while the other actions
                // use the async read-right check.
                if (!_currentPersonService.HaveNodeRights((int) id, tPerson.NodeRights.Read))
                {
                    // A caller without read right is sent to MyAsset's Detail action with the same
                    // id instead of receiving 403.
                    return this.RedirectToAction("Detail", "MyAsset", new { id });
                }
            }

            // A tab named in the request is kept; the default tab is looked up only when none was
            // given.
            if (id != null && tab == null)
                tab = await _objectDetailService.GetDefaultTabNameAsync((int)id, cancellationToken);

            ObjectDetailModel model = await _objectDetailService.GetObjectDetailModelAsync(id, tab, tabMode, cancellationToken);
            // The help link depends on whether the object is a template.
            if (model.IsTemplate)
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/object-templates/detail");
            else
                ViewBag.HelpUrl = Help.GetUrl("ui/objects/object");

            // AJAX requests receive only the detail partial; other requests receive the full page
            // built on the same model.
            if (IsAjaxRequest)
                return PartialView("~/Views/Shared/Detail/_Detail.cshtml", model);

            return View("~/Views/Shared/Detail/Index.cshtml", model);
        }

        [HttpGet]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public async Task<ActionResult> GetDetailCommandsAsync(int id, bool isNewPage, string tab = null, bool isTable = false, string type = "", DetailTabMode tabMode = DetailTabMode.None, CancellationToken cancellationToken = default)
        {
            bool haveReadAccessRights = await _currentPersonService.HaveNodeReadRightAsync(id, cancellationToken);
            if (!haveReadAccessRights)
                return new StatusCodeResult((int) HttpStatusCode.Forbidden);

            // The cached node supplies the template flag and the class id, which decide which
            // commands are built.
            Node detailObject = await _objectService.GetByIdOrNotExistsCachedAsync(id, cancellationToken);
            bool isTemplateObject = detailObject.IsTemplate;

            if (tab == null)
                tab = await _objectDetailService.GetDefaultTabNameAsync(id, cancellationToken);

            int classId = detailObject.lintClassId;

            // The header model is built here only to learn its active tab, which can differ from
            // the requested or default tab; the commands below are built for that tab, so they
            // match the header.
            ObjectHeaderDetailModel model = await _objectHeaderDetailService.GetHeaderDetailModelAsync(id, tab, type, tabMode, false, false, cancellationToken);
            tab = model.ActiveTab;
            // The command set depends on the tab, the object's class, its template status and
            // whether it is shown on a new page or in a table.
            CommandsWrapper commands = await _objectDetailService.GetCommandsWrapperAsync(tab, id, classId, isNewPage, isTable, isTemplateObject, tabMode, cancellationToken);

            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", commands);
        }

        [HttpGet]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public async Task<ActionResult> GetDetailHeaderAsync(int id, string tab = null, string type = "object", DetailTabMode tabMode = DetailTabMode.None, bool disableRelationsMap = false, CancellationToken cancellationToken = default)
        {
            bool haveReadAccessRights = await _currentPersonService.HaveNodeReadRightAsync(id, cancellationToken);
            if (!haveReadAccessRights)
                return new StatusCodeResult((int)HttpStatusCode.Forbidden);

            if (tab == null)
                tab = await _objectDetailService.GetDefaultTabNameAsync(id, cancellationToken);

            // This is the same header service used for commands, but here it receives the caller's
            // disableRelationsMap and true as the last argument.
            ObjectHeaderDetailModel model = await _objectHeaderDetailService.GetHeaderDetailModelAsync(id, tab, type, tabMode, disableRelationsMap, true, cancellationToken);
            return PartialView("~/Views/Shared/Detail/_DetailHeader.cshtml", model);
        }

        [HttpGet]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public async Task<ActionResult> GetDetailContentAsync(int id, string tab = null, string type = "object", DetailTabMode tabMode = DetailTabMode.None, CancellationToken cancellationToken = default)
        {
            bool haveReadAccessRights = await _currentPersonService.HaveNodeReadRightAsync(id, cancellationToken);
            // The two denial paths differ: AJAX callers get an inline HTML message with a normal
            // content response, while other callers get an exception carrying Forbidden and the
            // node id.
            if (!haveReadAccessRights)
            {
                if (IsAjaxRequest)
                    return Content("<div class=\"detail-no-content\">" + Localization.AccessDeniedToViewObject + "</div>");

                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, id));
            }

            if (tab == null)
                tab = await _objectDetailService.GetDefaultTabNameAsync(id, cancellationToken);

            bool isCommentForRecipientUsed = false;
            // The comment-for-recipient flag is looked up only for the property tab; every other
            // tab receives false.
            if (tab == "property")
                isCommentForRecipientUsed = _objectsService.IsCommentForRecipientUsed(new(id));

            ObjectDetailContentModel model = await _objectDetailContentService.GetDetailContentModelAsync(id, tab, type, tabMode, isCommentForRecipientUsed, cancellationToken);

            // Only the object-rules tab is wrapped in a view model; every other tab passes its
            // model straight to the view at its Path.
            if (model.TabDetail is ObjectDetailObjectRulesTabModel objectRulesModel)
            {
                ObjectDetailObjectRulesTabViewModel viewModel = new ObjectDetailObjectRulesTabViewModel(objectRulesModel);
                return PartialView(model.TabDetail.Path, viewModel);
            }

            return PartialView(model.TabDetail.Path, model.TabDetail);
        }

        [HttpGet]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "AnyAMRole,TemplateAccessUser", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public async Task<ActionResult> GetTabCountsAsync(int id, string tab = null, CancellationToken cancellationToken = default)
        {
            // Ids of zero or below are rejected with 400 before any rights lookup.
            if (id <= 0)
                return new StatusCodeResult((int)HttpStatusCode.BadRequest);

            bool haveReadAccessRights = await _currentPersonService.HaveNodeReadRightAsync(id, cancellationToken);
            if (!haveReadAccessRights)
                return new StatusCodeResult((int)HttpStatusCode.Forbidden);

            // Each key is a tab name. A tab is left out when it was not requested or its feature
            // is off. For example, tab "relations" with configuration management inactive returns
            // an empty object.
            Dictionary<string, int> counts = new Dictionary<string, int>();

            // A null tab fills every available count; a named tab fills only that one, and an
            // unrecognised name returns an empty object.
            if (tab == null || tab == "childObjects")
                counts["childObjects"] = await _objectService.GetChildrenCountAsync(id, cancellationToken);

            if (tab == null || tab == "relations")
            {
                if (ActivationHelper.IsConfigurationManagementActivated)
                    counts["relations"] = await _objectService.GetRelationsCountAsync(id, cancellationToken);
            }

            if (tab == null || tab == "software")
            {
                // The software count depends on the static Permissions flag of the software tab
                // model, not on activation.
                if (ObjectDetailSoftwareTabModel.Permissions)
                    counts["software"] = await _objectService.GetSoftwareCountAsync(id, cancellationToken);
            }

            if (tab == null || tab == "relatedTickets")
            {
                if (ActivationHelper.IsSdActivated)
                    counts["relatedTickets"] = await _objectService.GetTicketsCountAsync(id, cancellationToken);
            }

            if (tab == null || tab == "attachments")
                counts["attachments"] = await _objectService.GetAttachmentsCountAsync(id, cancellationToken);

            // The object-rules count comes from the rules service, through its template count
            // method.
            if (tab == null || tab == "objectRules")
                counts["objectRules"] = await _objectRuleService.GetCountForTemplateAsync(id, cancellationToken);

            return Json(counts);
        }

        #endregion
    }
}
