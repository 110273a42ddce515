/*
 * Drives the user-side asset confirmation modal and the admin notification about an opened
 * inventory. The confirmation GET builds a view model from the confirmation service and shows a
 * grid only to users responsible for assets. The POST reads one JSON array and splits it by
 * IsAssetCheck into check results and assignment answers. It may then generate transfer PDFs,
 * saves each check, records each acceptance, and reports whether confirmations or signatures are
 * still pending. SendNotification mails each non-default locale's translated text to receivers
 * with that locale, sends the default text to the rest, and clears the inventory-opened cache
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AssetConfirmation;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Rebex.Mail;
using Role = Mimerex.WebApp.Infrastructure.Attributes.Roles;

namespace Mimerex.WebApp.Controllers.AM
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilotorIAorEHF)]
    public class AssetCheckController(
        IAssetCheckService assetCheckService,
        IAssetConfirmationService assetConfirmationService,
        IAssetSettingsService assetSettingsService,
        ICommandsWrapperService commandsWrapperService)
        : Infrastructure.Controller("assetCheck", AppIds.AM)
    {
        private readonly ICommandsWrapperService commandsWrapperService = commandsWrapperService;
        private readonly IAssetCheckService assetCheckService = assetCheckService;
        private readonly IAssetConfirmationService assetConfirmationService = assetConfirmationService;
        private readonly IAssetSettingsService assetSettingsService = assetSettingsService;

        #region AssetConfirmation

        public async Task<IActionResult> AssetConfirmationAsync(CancellationToken cancellationToken)
        {
            // The linked source cancels the awaited service calls when either the action's token
            // or the request-aborted token fires.
            var ct = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            int userNodeId = Person.GetUserNodeId(PersonPrincipal.CurrentPersonId);
            AssetConfirmationViewModel assetConfirmationViewModel = await GetAssetConfirmationViewModel(userNodeId, ct.Token);
            ViewBag.HelpUrl = Help.GetUrl("ui/main/asset-confirmation");
            return PartialView("~/Views/AssetCheck/_AssetConfirmationModal.cshtml", assetConfirmationViewModel);
        }

        private async Task<AssetConfirmationViewModel> GetAssetConfirmationViewModel(int userNodeId, CancellationToken cancellationToken)
        {
            var assetConfirmationViewModel = new AssetConfirmationViewModel
            {
                Assets = await assetConfirmationService.GetAssetsForConfirmationAsync(userNodeId, cancellationToken),
                Documents = await assetConfirmationService.GetUnsignedDocumentsAsync(userNodeId, cancellationToken),
                RequireUserAuthentication = TransferConfirmAlertConfig.Get().RequireUserAuthentication,
                IsResponsibleForAssets = await Mimerex.API.Common.Person.IsResponsibleForAssetAsync(PersonPrincipal.CurrentPersonId, cancellationToken)
            };

            // The grid is created only for users responsible for assets; for everyone else it
            // stays null.
            assetConfirmationViewModel.Grid = assetConfirmationViewModel.IsResponsibleForAssets
                ? new AssetConfirmationGrid()
                : null;
            
            return assetConfirmationViewModel;
        }

        
        [HttpPost]
        public async Task<IActionResult> AssetConfirmationPostAsync(string assets, CancellationToken cancellationToken)
        {
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            // The same JSON string is deserialized once per record type; the lists are built here,
            // and the deferred Where clauses only re-filter them when enumerated later.
            IEnumerable<AssetAssignmentRecord> assetConfirmationList = JsonConvert.DeserializeObject<List<AssetAssignmentRecord>>(assets).Where(i => !i.IsAssetCheck);

            IEnumerable<AssetCheckRecord> assetCheckList = JsonConvert.DeserializeObject<List<AssetCheckRecord>>(assets)
                .Where(i => i.IsAssetCheck);
            
            var settings = assetSettingsService.GetAssetAssignmentSettings();
            // Transfer documents are generated only when PDF generation is enabled and a report
            // template id is set, and before the confirmations below are recorded.
            if (settings.GeneratePdfByConfirmation)
            {
                if (settings.ConfirmationPrintReportTemplateId.HasValue)
                {
                    await assetConfirmationService.CreateTransferDocumentsAsync(assetConfirmationList,
                        settings.ConfirmationPrintReportTemplateId.Value, cancellationSource.Token);
                }
            }
            
            
            // Asset checks
            foreach (AssetCheckRecord model in assetCheckList)
            {
                // Found arrives as text: "true" or "false" (any letter case) parse, while anything
                // else, such as "yes" or null, is saved as unknown (null).
                bool? found = bool.TryParse(model.Found, out var f) ? f : null;

                // The reason is kept only when the asset was explicitly not found; for example,
                // Found "true" with Reason "broken" saves a null reason.
                var reason = found == false && !string.IsNullOrEmpty(model.Reason) ? model.Reason : null;
                var note = !string.IsNullOrEmpty(model.Note) ? model.Note : null;

                assetCheckService.Save(model.Id, found, note, reason);
            }

            foreach (AssetAssignmentRecord model in assetConfirmationList)
            {
                assetConfirmationService.ConfirmAsset(model.Id, model.Accepted);
            }

            int userNodeId = Person.GetUserNodeId(PersonPrincipal.CurrentPersonId);

            bool hasUncheckedAssets = await assetConfirmationService.HasUserUnconfirmedAssetsAsync(userNodeId, cancellationSource.Token);

            bool hasUnsignedTransferDocuments = await assetConfirmationService.HasAnyUnsignedDocumentsAsync(userNodeId, cancellationSource.Token);

            // assetConfirmed is true while anything is still pending, meaning unconfirmed assets
            // or unsigned transfer documents remain for this user.
            return Json(new { assetConfirmed = hasUncheckedAssets || hasUnsignedTransferDocuments });
        }
        #endregion

        #region Asset check

        public ActionResult EditNote(int id, string note, bool showReason, bool showNote, string reason, bool removeSelectedOptionOnClosed = false, bool isFromAssignment = false)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/asset-check/note");
            // Passes the query values straight into the note model for the _Note partial.
            return PartialView("_Note", new SetNoteForAdminModel(id, note, showReason, showNote, reason, removeSelectedOptionOnClosed, isFromAssignment));
        }

        #endregion

        #region Notification for administrators about opened inventory

        /// <summary>
        /// Cache key of the inventory-opened entry, which is removed when notifications are sent.
        /// </summary>
        private const string InventoryOpenedCacheId = "InventoryOpened";

        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilotorIA, Roles = $"{Role.AssetAdministrator},{Role.AssetManager},{Role.Accountant}")]
        public ActionResult ViewNotification(bool popup)
        {
            ViewBag.Navigation = this.commandsWrapperService.SetCommands(CommandsForPage.AssetCheckView, null, null, null);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/web-asset-check/send-notification");
            AssetCheckSendMessageModel model = AssetCheckSendMessageModel.Get(assetCheckService);
            // Missing translations do not block the page; they show a warning attached to the
            // EnabledLocales field.
            if (model.NotUpdated)
            {
                ModelState.AddModelError("EnabledLocales", Resources.Localization.SendNotificationTranslationMissingWarning);
            }

            model.IsPopup = popup;

            return View("ViewNotification", model);
        }

        [HttpPost]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilotorIA, Roles = $"{Role.AssetAdministrator},{Role.AssetManager},{Role.Accountant}")]
        public ActionResult SendNotification(bool isPopup)
        {
            AssetCheckSendMessageModel model = AssetCheckSendMessageModel.Get(assetCheckService);

            // With no receivers, nothing is sent and the cache entry stays.
            if (model.NumberOfRecivers > 0)
            {
                CacheUtil.RemoveItem(InventoryOpenedCacheId);
                List<AssetCheckReceivers> receivers = assetCheckService.GetNotificationReceivers();

                // Each non-default locale's translation goes only to receivers whose person locale
                // id equals that locale's id.
                foreach (AssetCheckNotificationLocale translated in model.NotificationLocales.Where(x => x.defaultLocale != true))
                {
                    List<string> receiverEmails = receivers.Where(x => x.iPersonLocaleId == translated.iLocaleId).Select(y => y.sPersonEmail).ToList();

                    if (receiverEmails.Count > 0) AssetAssignment.SendMessage(model.From, translated.Subject, translated.Text, receiverEmails);
                }

                // Receivers whose locale is one of the enabled locales get the default text only
                // if that locale is the default one. Everyone else gets the default text. Example:
                // enabled locales 1 and 2 with default 1; a locale-2 person is excluded here
                // because they were mailed above, while locale-1 and locale-3 people are included.
                List<string> defaultReceiverEmails = receivers.Where(x =>
                {
                    if (model.EnabledLocales.Any(
                            y => y.Value.Equals(x.iPersonLocaleId.ToString())))
                    {
                        int? lngPersonLocaleId = x.iPersonLocaleId.HasValue ? x.iPersonLocaleId : 0;
                        return lngPersonLocaleId ==
                               model.NotificationLocales.Where(w => w.defaultLocale == true).Select(v => v.iLocaleId)
                                   .FirstOrDefault();
                    }

                    return true;
                }).Select(z => z.sPersonEmail).ToList();

                // Subject and text come from the first default-locale entry.
                if (defaultReceiverEmails.Count > 0)
                    AssetAssignment.SendMessage(model.From, model.NotificationLocales.Where(x => x.defaultLocale == true).Select(y => y.Subject).FirstOrDefault(),
                        model.NotificationLocales.Where(x => x.defaultLocale == true).Select(y => y.Text).FirstOrDefault(), defaultReceiverEmails);
            }

            model.IsPopup = isPopup;
            // The confirmation view is rendered without a model, so the popup flag reaches it
            // through ViewBag.
            ViewBag.isPopup = isPopup;

            return View("~/Views/AssetCheck/NotificationSend.cshtml");
        }

        #endregion
    }
}
