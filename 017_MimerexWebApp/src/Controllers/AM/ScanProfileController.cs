/*
 * Serves the on-demand scan dialog for selected objects and the endpoints behind it. The modal
 * action reduces the selection to computers, preselects a detect profile only when every computer
 * shares one, and passes the computer ids to the view as one semicolon-separated string. The scan
 * and profile-update actions parse that string back, then either queue manual scan requests or
 * assign the profile. SuggestScanProfiles feeds a profile picker, answering either a text search
 * or a lookup of one profile by id, with the default profile as fallback.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.DetectProfiles;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using System.IO.Compression;
using System.Net;
using Mimerex.API.Utils;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Controllers.AM
{
    [AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandDiscoveryAgent)]
    public class ScanProfileController : Infrastructure.Controller
    {
        /// <summary>
        /// Used to resolve computers, load their nodes and look up scan profiles.
        /// </summary>
        private readonly IObjectsService objectsService;

        public ScanProfileController(IObjectsService objectsService, IObjectService objectService) : base("objects", AppIds.AM)
        {
            this.objectsService = objectsService;
        }

        [HttpPost]
        public async Task<ActionResult> OnDemandScanModalAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken, bool showScan = false)
        {
            var computerIds = objectsService.GetComputersOrComputerSets(objectIds); // if broader selection then get computer ids only

            // Null when the computers disagree on a profile or none were found, so the dialog
            // opens without a preselected profile.
            int? detectProfileId = await GetProfileIdFromComputerNodesAsync(computerIds, cancellationToken);

            // Ids travel as one joined string, e.g. 4, 9, 12 becomes "4;9;12", which the post
            // actions split again with ToIntList(';').
            var model = new OnDemandScanViewModel
            {
                ComputerIds = String.Join(';', computerIds),
                ComputerCount = computerIds.Count()
            };

            if (detectProfileId.HasValue) model.ProfileId = detectProfileId.Value;

            ViewBag.HelpUrl = Help.GetUrl("ui/objects/object/scan");
            ViewBag.ShowScan = showScan;

            return PartialView("~/Views/AM/Object/_Scan.cshtml", model);
        }


        /// <summary>
        /// Returns the detect profile shared by all given computers: for nodes with profiles 3, 3,
        /// 3 the result is 3, while 3, 5 returns null at the second node. An empty node list yields
        /// null because FirstOrDefault finds no first node.
        /// </summary>
        private async Task<int?> GetProfileIdFromComputerNodesAsync(IEnumerable<int> computerIds, CancellationToken cancellationToken)
        {
            var nodes = await objectsService.GetObjectsAsync(computerIds, cancellationToken);

            int? detectProfileId = nodes.FirstOrDefault()?.DetectProfileId;
            foreach (var node in nodes)
            {
                if (node.DetectProfileId != detectProfileId) return null;
            }

            return detectProfileId;
        }

        [HttpPost]
        public async Task<ActionResult> OnDemandScanAsync(OnDemandScanViewModel model, CancellationToken cancellationToken)
        {
            // A profile id below 1 means none was chosen; the error is sent back as a JSON payload
            // for the dialog to show, not as an HTTP error status.
            if (model.ProfileId < 1) return Json(new JsonError<string>(String.Format(global::Mimerex.WebApp.Resources.Localization.FieldIsMandatory, global::Mimerex.WebApp.Resources.Localization.Profile)));

            var computerIds = model.ComputerIds.ToIntList(';');

            // When parsing yields no ids, no scan request is made, yet success (0) is still
            // returned.
            if (computerIds.Count > 0)
                await Scan.AddManualScanRequestsAsync(computerIds, model.ProfileId, cancellationToken);

            return Json(0);
        }

        [HttpPost]
        public ActionResult UpdateScanProfile(OnDemandScanViewModel model)
        {
            if (model.ProfileId < 1) return Json(new JsonError<string>(String.Format(global::Mimerex.WebApp.Resources.Localization.FieldIsMandatory, global::Mimerex.WebApp.Resources.Localization.Profile)));

            var computerIds = model.ComputerIds.ToIntList(';');

            // Assigns the chosen profile to the listed computers, reading ids in the same format
            // as the scan action.
            Scan.SetScanProfile(computerIds, model.ProfileId);

            return Json(0);
        }

        [HttpPost]
        public JsonResult SuggestScanProfiles(SuggestQueryModel model)
        {
            // Type "suggestion" treats Query as free text and returns each matching profile as an
            // id/name pair.
            if (model.Type == "suggestion")
            {
                var profiles = objectsService.SuggestScanProfiles(model.Query);

                var suggestProfiles = new List<SuggestScanProfileModel>();

                foreach(var profile in profiles)
                {
                    suggestProfiles.Add(new SuggestScanProfileModel {
                        Id = profile.id,
                        Name = profile.ProfileName,
                    });
                }

                return Json(suggestProfiles);
            }

            if (model.Type == "value")
            {
                // Type "value" treats Query as a profile id; an unparsable query or 0 falls
                // through to the default scan profile, so the picker gets a single entry either
                // way.
                if (int.TryParse(model.Query, out var id) && id != 0)
                {
                    var profile = DetectProfileDetailModel.Get(id);
                    return Json(new List<SuggestScanProfileModel>
                    {
                        new SuggestScanProfileModel
                        {
                            Id = profile.id,
                            Name = profile.ProfileName
                        }
                    });
                }

                var defaultProfile = objectsService.GetDefaultScanProfile();
                return Json(new List<SuggestScanProfileModel>
                    {
                        new SuggestScanProfileModel
                        {
                            Id = defaultProfile.id,
                            Name = defaultProfile.ProfileName
                        }
                    });
            }

            // Any other type is rejected with 400 Bad Request.
            throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized suggestion type{model.Type}");
        }

    }
}
