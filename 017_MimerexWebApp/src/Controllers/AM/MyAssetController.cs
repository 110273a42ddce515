/*
 * Serves the asset detail page for one object as a shell view plus three partials fetched
 * separately: commands, tab content and header. Every action except Index first checks that the
 * current person may read the node and throws a 403 CustomHttpException otherwise. Each partial is
 * therefore guarded on its own rather than relying on the shell page's check. Content and header
 * start from models built by LoadDetail or LoadHeader. The actions then fill in the parts that
 * depend on the current person, such as locale, admin status, local time and pending confirmation.
 */
using System;
using System.Net;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.AM.Asset;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.AM
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class MyAssetController : Controller
    {
        private readonly ISectionService sectionService;
        private readonly IObjectService objectService;
        private readonly IPropertyService propertyService;

        private readonly ICurrentPersonService currentPersonService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public MyAssetController(ISectionService sectionService, IObjectService objectService,
            IPropertyService propertyService,
            ICurrentPersonService currentPersonService,
            ICommandsWrapperService commandsWrapperService) : base("objects", AppIds.AM)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.sectionService = sectionService;
            this.objectService = objectService;
            this.propertyService = propertyService;
            this.currentPersonService = currentPersonService;
        }

        /// <summary>
        /// Index has no page of its own and sends the user to the person detail view opened on its
        /// asset tab.
        /// </summary>
        public ActionResult Index()
        {
            return RedirectToAction("Detail", "Person", new { tab = "asset" });
        }

        /// <summary>
        /// id is the object node id; tab is passed into the detail model so the shell page opens on
        /// the requested tab.
        /// </summary>
        public async Task<ActionResult> DetailAsync(int id, string tab, CancellationToken cancellationToken)
        {
            if(!await currentPersonService.HaveNodeReadRightAsync(id, cancellationToken))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, id));
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/search/persons/person/asset");

            AssetDetailModel model = new AssetDetailModel(id, tab);
            // The null-conditional leaves Name null when the lookup returns null instead of
            // throwing.
            model.Name = objectService.GetByIdOrNotExists(id)?.txtName;

            return View("~/Views/Shared/Detail/Index.cshtml", model);
        }

        [HttpGet]
        public async Task<ActionResult> GetDetailCommandsAsync(int id, bool openNewPage, CancellationToken cancellationToken)
        {
            if (!await currentPersonService.HaveNodeReadRightAsync(id, cancellationToken))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, id));
            }

            // openNewPage is passed through unchanged to the command set built for MyAssetDisplay.
            var model = commandsWrapperService.SetCommands(CommandsForPage.MyAssetDisplay, id, openNewPage);
            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", model);
        }
        [HttpGet]
        public async Task<ActionResult> GetDetailContentAsync(int id, string tab = "properties", CancellationToken cancellationToken = default)
        {
            if (!await currentPersonService.HaveNodeReadRightAsync(id, cancellationToken))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, id));
            }

            AssetDetailContentModel model = new AssetDetailContentModel();
            model.LoadDetail(id, tab);

            // Only two tabs get extra data here; any other tab is rendered exactly as LoadDetail
            // built it. The casts assume LoadDetail created the tab model type matching the tab
            // name, otherwise they throw InvalidCastException.
            switch (model.ActiveTab)
            {
                case "properties":
                {
                    ((AssetPropertiesTabModel)model.TabDetail).NodeProperties = propertyService.GetAssetPropertiesList(id, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), PersonPrincipal.CurrentPerson.IsAMAdmin());
                    break;
                }
                case "software":
                {
                    // A missing scan date is shown as the localized Unknown text; otherwise the
                    // UTC timestamp is converted to the current person's local time before
                    // formatting.
                    DateTime? lastSwScan = API.AM.Scan.LastSWScan(id);
                    ((AssetSoftwareTabModel)model.TabDetail).LastSwDetection = lastSwScan.HasValue ? PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(lastSwScan.Value).ToString() : Localization.Unknown;
                    break;
                }
            }

            // The partial view path comes from the tab model itself, so each tab chooses its own
            // view.
            return PartialView(model.TabDetail.Path, model.TabDetail);
        }

        [HttpGet]
        public async Task<ActionResult> GetDetailHeaderAsync(int id, string tab = "properties", bool newPage = true, CancellationToken cancellationToken = default)
        {
            if (!await currentPersonService.HaveNodeReadRightAsync(id, cancellationToken))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToNode, id));
            }

            AssetHeaderDetailModel model = new AssetHeaderDetailModel();
            model.LoadHeader(id, tab, newPage);

            ((AssetDetailHeaderModel)model.Header).NodeInfo = objectService.GetByIdOrNotExists(id);
            ((AssetDetailHeaderModel)model.Header).ConfirmationNeeded = objectService.ObjectNeedsConfirmationByUser(id, PersonPrincipal.CurrentPersonId);

            // Sections are looked up only when AMverify or ITverify is activated; otherwise an
            // empty list is set so the header view always gets a non-null list. The lookup reads
            // the class id from NodeInfo, so NodeInfo must be assigned before this point.
            if (API.Common.Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.AMverify) || API.Common.Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.ITverify))
            {
                ((AssetDetailHeaderModel)model.Header).SectionList = sectionService.GetSectionsForObjectClass(((AssetDetailHeaderModel)model.Header).NodeInfo.lintClassId, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId());
            }
            else
            {
                ((AssetDetailHeaderModel)model.Header).SectionList = [];
            }

            return PartialView("~/Views/Shared/Detail/_DetailHeader.cshtml", model);
        }
    }
}
