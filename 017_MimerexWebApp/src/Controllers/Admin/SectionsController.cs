/*
 * Serves the administration screens for the service-desk section tree: listing, detail, move,
 * copy, bulk edit, tree browsing and search, SLA-right removal, and XML export and import. Bulk
 * edit runs in two steps: EditSectionsAsync renders the form for a comma-separated id list, and
 * the EditAsync POST validates it and copies only the fields marked as enabled onto each selected
 * section. Import also runs in two steps that share state through the cache: CheckImport parses
 * and validates the uploaded XML and caches the configuration under a new GUID, and Import later
 * reads it back by that GUID and applies it. Tree actions page children in blocks of 250, using a
 * placeholder node that the client uses to ask for the rest.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Mimerex.API;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model.XmlExport;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Section = Mimerex.API.SD.Section;
using Sections = Mimerex.API.SD.Sections;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Class-level access requires one of these three roles and the SD module; several actions
    /// below override this with their own, wider AccessAuthorize settings.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class SectionsController : Infrastructure.Controller
    {
        /// <summary>
        /// Reads section-level data such as move-target role masks, section names and related
        /// ticket rules.
        /// </summary>
        private readonly ISectionService sectionService;
        /// <summary>
        /// Supplies form data to the detail and edit models when they load a section.
        /// </summary>
        private readonly INewTicketSectionFormService sectionFormService;
        private readonly ITicketRepository ticketRepository;
        /// <summary>
        /// Provides global properties; ShowCustomWorkflow is read from it for the bulk edit form.
        /// </summary>
        private readonly Mimerex.API.Common.Repository.Interfaces.IPropertyRepository propertyRepository;
        /// <summary>
        /// Builds the page command (toolbar) definitions that views receive through
        /// ViewBag.Navigation.
        /// </summary>
        private readonly ICommandsWrapperService commandsWrapperService;

        public SectionsController(
            ISectionService sectionService,
            INewTicketSectionFormService sectionFormService,
            ITicketRepository ticketRepository,
            Mimerex.API.Common.Repository.Interfaces.IPropertyRepository propertyRepository,
            ICommandsWrapperService commandsWrapperService)
            : base(nameof(Sections).ToLower(), AppIds.Admin)
        {
            // The base receives nameof(Sections).ToLower(), which resolves to "sections" because
            // nameof yields the alias name, together with the Admin application id.
            this.commandsWrapperService = commandsWrapperService;
            this.sectionService = sectionService;
            this.sectionFormService = sectionFormService;
            this.ticketRepository = ticketRepository;
            this.propertyRepository = propertyRepository;
        }

        // GET: Sections
        public ActionResult Index(int? sectionId = null)
        {
            // The helper is serialized to JSON and passed to the command builder so that the
            // section index toolbar can reflect the removed-section options.
            var sectionsHelper = new SectionsHelper { SectionRemoved = true, HideRemoved = true };

            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.SectionIndex, JsonConvert.SerializeObject(sectionsHelper));
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service");

            return View(new SectionsModel(sectionId));
        }

        /// <summary>
        /// Loads one section's detail into a partial view; the sectionFormService is passed so the
        /// model can read the section's form.
        /// </summary>
        public async Task<ActionResult> GetDetailAsync(int sectionId, CancellationToken cancellationToken)
        {
            try
            {
                var model = await new SectionDetailsModel().GetAsync(sectionId, sectionFormService, cancellationToken);
                return PartialView("~/Views/Section/_Detail.cshtml", model);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Only a cancellation triggered by this request's token is turned into an empty
                // response; an OperationCanceledException from any other source still propagates.
                return new EmptyResult();
            }
        }
       
        /// <summary>
        /// Moves a section under a new parent, or to the top level when parentId is null, and
        /// reports an InheritanceException as JSON with result false and the exception's message.
        /// </summary>
        public ActionResult MoveSections(int sectionId, int? parentId)
        {
            try
            {
                Section.Move(sectionId, parentId);
            }
            catch (InheritanceException ex)
            {
                // This action answers with the keys result and message, while CopySections uses
                // success and errorMessage, so callers must read different property names.
                return Json(new { result = false, message = ex.Message });
            }

            return Json(new { result = true });
        }

        /// <summary>
        /// Copies copiedSectionId under selectedSectionId, with or without its subtree, recording
        /// the current person; inheritance and invalid-operation failures both come back as success
        /// false with the exception message.
        /// </summary>
        public ActionResult CopySections(int? selectedSectionId, int copiedSectionId, bool copyWithSubtree, bool showRemoved)
        {
            try
            {
                Section.Copy(copiedSectionId, selectedSectionId, copyWithSubtree, PersonPrincipal.CurrentPersonId);
            }
            catch (InheritanceException ex)
            {
                return Json(new { success = false, errorMessage = ex.Message });
            }
            catch(InvalidOperationException ex)
            {
                return Json(new { success = false, errorMessage = ex.Message });
            }

            return Json(new { success = true });
        }

        /// <summary>
        /// With showRemoved given, only the tree is re-rendered with that filter and the stored
        /// preference is left alone; without it, the per-user grid/tree preference is flipped and
        /// the matching view is returned.
        /// </summary>
        public ActionResult ShowSectionAsTreeOrGrid(bool? showRemoved)
        {
            if (showRemoved.HasValue)
            {
                return PartialView("~/Views/Sections/_SectionsTree.cshtml", new SectionsTreeModel(0, showRemoved.Value, true));
            }

            // The setting is toggled before it is read, so a user who was on the grid gets the
            // tree (with removed sections hidden) and the reverse.
            CurrentUserSettings.AdminSectionShowedAsGrid.Value = !CurrentUserSettings.AdminSectionShowedAsGrid.Value;
            if (CurrentUserSettings.AdminSectionShowedAsGrid.Value)
            {
                return PartialView("~/Views/Sections/_SectionsGrid.cshtml", new SectionsModel());
            }
            else
            {
                return PartialView("~/Views/Sections/_SectionsTree.cshtml", new SectionsTreeModel(0, false, true));
            }
        }

        /// <summary>
        /// sectionsIds is kept as the raw comma-separated string in SelectedIds, and EditAsync
        /// later parses it back into integer ids, so the two actions share that format.
        /// </summary>
        public async Task<ActionResult> EditSectionsAsync(string sectionsIds, CancellationToken cancellationToken)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);

            var model = new SectionsEditModel();

            model.SelectedIds = sectionsIds;
            await model.LoadSectionsDataAsync(ticketRepository, sectionFormService, propertyRepository, cancellationToken);
            // The custom-workflow flag is copied from the global property onto the model after
            // loading so the edit view knows whether to offer that field.
            model.ShowCustomWorkflow = propertyRepository.ShowCustomWorkflow.Value;

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/multi-edit/edit");
            return View("Edit", model);
        }

        /// <summary>
        /// Applies a bulk edit: validates the enabled fields, converts the tile color, then loads,
        /// updates and saves each selected section, skipping home-page sections.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> EditAsync(SectionsEditModel model, bool isPopup, CancellationToken cancellationToken)
        {
            #region Validace
            // The required-field, prefix/suffix, order-range and icon checks inside run only when
            // at least one of these five enabled flags is set.
            if (model.sHdSectionShortEnabled || model.sHdSectionEmailEnabled || model.sHdSectionMessageTagPrefixEnabled
                || model.sHdSectionMessageTagSuffixEnabled || model.nHdSectionOrderEnabled)
            {
                if (model.sHdSectionShortEnabled && string.IsNullOrEmpty(model.sHdSectionShort))
                {
                    ModelState.AddModelError("sHdSectionShort", Localization.FillInThisField);
                }
                if (model.sHdSectionEmailEnabled && string.IsNullOrEmpty(model.sHdSectionEmail))
                {
                    ModelState.AddModelError("sHdSectionEmail", Localization.FillInThisField);
                }
                // TicketTypeId 0 is treated as "nothing selected" when the ticket type field is
                // enabled.
                if (model.TicketTypeIdEnabled && model.TicketTypeId == 0)
                {
                    ModelState.AddModelError("TicketTypeId", Localization.FillInThisField);
                }
                if (model.sHdSectionMessageTagPrefixEnabled)
                {
                    if (string.IsNullOrWhiteSpace(model.sHdSectionMessageTagPrefix))
                    {
                        ModelState.AddModelError("sHdSectionMessageTagPrefix", Localization.FillInThisField);
                    }
                    else if (!API.Internal.Section.ValidatePrefixSuffix(model.sHdSectionMessageTagPrefix))
                    {
                        ModelState.AddModelError("sHdSectionMessageTagPrefix", Localization.PrefixSuffixAllowedChars);
                    }
                }
                if (model.sHdSectionMessageTagSuffixEnabled)
                {
                    if (string.IsNullOrWhiteSpace(model.sHdSectionMessageTagSuffix))
                    {
                        ModelState.AddModelError("sHdSectionMessageTagSuffix", Localization.FillInThisField);
                    }
                    else if (!API.Internal.Section.ValidatePrefixSuffix(model.sHdSectionMessageTagSuffix))
                    {
                        ModelState.AddModelError("sHdSectionMessageTagSuffix", Localization.PrefixSuffixAllowedChars);
                    }
                }
                // Order must lie in the closed range 0 to 999999; for example 1000000 or -1 adds
                // an InsertNumberBetween error, while 0 and 999999 pass.
                const double MinOrder = 0;
                const double MaxOrder = 999999;
                if (model.nHdSectionOrder < MinOrder || model.nHdSectionOrder > MaxOrder)
                {
                    ModelState.AddModelError("nHdSectionOrder", string.Format(Localization.InsertNumberBetween, MinOrder, MaxOrder));
                }
                if (model.ChangeIconEnabled && model.LibraryIconId == 0)
                {
                    ModelState.AddModelError("ChangeIconEnabled", Localization.SelectIcon);
                }
            }
            #endregion

            // Custom column values are validated against the request; any problems are reported
            // through InvalidFormat as a semicolon-separated string.
            model.CustomCols.ValidateValues(ControllerContext.HttpContext, "CustomCols");
            if (!string.IsNullOrEmpty(model.CustomCols.InvalidFormat))
            {
                var invalidColumns = model.CustomCols.InvalidFormat.Split(';');
                // The string is read in pairs and only the first entry of each pair, a column
                // name, is used; for "Color;x;Size_Suggest;y" the loop visits indexes 0 and 2 and
                // stops because i must stay below Length - 1.
                for (var i = 0; i < invalidColumns.Length - 1; i += 2)
                {
                    var columnName = invalidColumns[i];
                    if (invalidColumns[i].Contains("_Suggest"))
                    {
                        // Cutting the last 8 characters, the length of "_Suggest", maps a suggest
                        // input back to its column, for example "Size_Suggest" becomes "Size", so
                        // the error attaches to the visible field.
                        columnName = invalidColumns[i].Substring(0, invalidColumns[i].Length - 8);
                    }
                    ModelState.AddModelError(columnName, Localization.InvalidValue);
                }
                // A model-wide error is added as well, so the summary shows a general message
                // besides the per-column ones.
                ModelState.AddModelError("", Localization.InvalidFormat);
            }

            #region UloĹľenĂ­ dat
            // The color is converted before the ModelState check, so this runs even for a form
            // that will be sent back with errors.
            Color webColor = ColorTranslator.FromHtml(model.TileColorHex);
            // The hex string is built in blue, green, red order, so "#FF8000" (R=FF, G=80, B=00)
            // becomes "0080FF".
            string HTMLcolor = webColor.B.ToString("X2") + webColor.G.ToString("X2") + webColor.R.ToString("X2");

            // Parsed as hexadecimal, "0080FF" gives TileColor 33023; this integer is what gets
            // copied to each section when TileColorHexEnabled is set.
            model.TileColor = Int32.Parse(HTMLcolor, System.Globalization.NumberStyles.HexNumber);

            try
            {
                // FetchValues receives ModelState so it can record problems directly. A
                // FormatException carrying the CustomColumns.ModelErrorException message is
                // ignored here, while any other FormatException message becomes a model-wide error
                // that blocks saving.
                model.CustomCols.FetchValues(ControllerContext.HttpContext, "customCols", ModelState);
            }
            catch (FormatException ex) when (ex.Message.Equals(CustomColumns.ModelErrorException))
            {
                //toto je v pořádku
            }
            catch (FormatException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
            }

            // When invalid, the Edit view is re-rendered with the same command set and help link
            // as EditSectionsAsync, plus NoNav and the popup flag so a dialog stays a dialog.
            if (!ModelState.IsValid)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/multi-edit/edit");
                ViewBag.NoNav = true;
                ViewBag.isPopup = isPopup;
                
                return View("~/Views/Sections/Edit.cshtml", model);
            }

            // Convert.ToInt32 throws on an empty or non-numeric entry, so "3,7,12" works but a
            // trailing comma such as "3,7," fails before any section is saved.
            int[] ids = model.SelectedIds.Split(',').Select(n => Convert.ToInt32(n)).ToArray();
            foreach (int sectionId in ids)
            {
                // Each section is reloaded from storage in bulk-edit mode, so fields the form does
                // not enable keep their stored values.
                var hdsection = await new SectionEditModel().GetAsync(sectionId, isBulkEdit: true, ticketRepository: ticketRepository, sectionFormService: sectionFormService, cancellationToken: cancellationToken, propertyRepository: propertyRepository);

                // Home-page sections are skipped entirely: nothing is assigned, nothing is saved,
                // and no notification templates are updated for them.
                if (!hdsection.HomePage) //homepage kontrola
                {
                    if (model.sHdSectionShortEnabled)
                    {
                        hdsection.sHdSectionShort = model.sHdSectionShort;
                    }
 
                    if (model.mHdSectionDescEnabled)
                    {
                        hdsection.mHdSectionDesc = model.mHdSectionDesc;
                    }

                    if (model.TileTypeEnabled)
                    {
                        hdsection.TileType = model.TileType;
                    }
                   
                    if (model.TileColorHexEnabled)
                    {
                        hdsection.TileColor = model.TileColor;
                    }

                    if (model.nHdSectionOrderEnabled)
                    {
                        hdsection.nHdSectionOrder = model.nHdSectionOrder;
                    }
                    if (model.KeywordsEnabled)
                    {
                        hdsection.Keywords = model.Keywords;
                    }

                    // Sections that have a TargetHdSectionId receive only the general fields above
                    // and the knowledge folders; the fields inside this block apply only to
                    // sections without one.
                    if (!hdsection.TargetHdSectionId.HasValue)
                    {
                        if (model.sHdSectionEmailEnabled)
                        {
                            hdsection.sHdSectionEmail = model.sHdSectionEmail;
                        }
                        if (model.sHdSectionPhoneEnabled)
                        {
                            hdsection.sHdSectionPhone = model.sHdSectionPhone;
                        }
                        if (model.TicketTypeIdEnabled)
                        {
                            hdsection.TicketTypeId = model.TicketTypeId;
                        }

                        if (model.sHdSectionMessageTagPrefixEnabled)
                        {
                            hdsection.sHdSectionMessageTagPrefix = model.sHdSectionMessageTagPrefix;
                        }
                        if (model.sHdSectionMessageTagSuffixEnabled)
                        {
                            hdsection.sHdSectionMessageTagSuffix = model.sHdSectionMessageTagSuffix;
                        }
                        if (model.DefaultLanguageEnabled)
                        {
                            hdsection.DefaultLanguageId = model.DefaultLanguageId;
                        }
                        if (model.DefaultTimeZoneEnabled)
                        {
                            hdsection.DefaultTimeZone = model.DefaultTimeZone;
                        }
                        if (model.bHdSectionFolderEnabled)
                        {
                            hdsection.bHdSectionFolder = model.bHdSectionFolder;
                        }
                        if (model.ForceUseSolverLicenseEnabled)
                        {
                            hdsection.ForceUseSolverLicense = model.ForceUseSolverLicense;
                        }
                        if (model.ShowInServiceCatalogEnabled)
                        {
                            hdsection.ShowInServiceCatalog = model.ShowInServiceCatalog;
                        }
                        if (model.sHdSectionNewHdTicketUrlEnabled)
                        {
                            hdsection.sHdSectionNewHdTicketUrl = model.sHdSectionNewHdTicketUrl;
                        }
                        if (model.sHdSectionUserShowFieldsEnabled)
                        {
                            hdsection.sHdSectionUserShowFields = model.sHdSectionUserShowFields;
                        }
                        if (model.nHdSectionUserReopenDaysEnabled)
                        {
                            hdsection.nHdSectionUserReopenDays = model.nHdSectionUserReopenDays;
                        }
                        if (model.bHdSectionHdTicketUserReadEnabled)
                        {
                            hdsection.bHdSectionHdTicketUserRead = model.bHdSectionHdTicketUserRead;
                        }
                        if (model.UserManagerCanReadTicketsEnabled)
                        {
                            hdsection.UserManagerCanReadTickets = model.UserManagerCanReadTickets;
                        }
                        if (model.GuestCanSeeTicketsEnabled)
                        {
                            hdsection.GuestCanSeeTickets = model.GuestCanSeeTickets;
                        }

                        if (model.MyAssetsClassesEnabled)
                        {
                            hdsection.MyAssetClasses = model.MyAssetClasses;
                        }
                        else
                        {//zabrĂˇnĂ­ to asociovĂˇnĂ­ i navrĂˇcenĂ­ novĂ˝ch assetĹŻ pro sekci
                            hdsection.UpdateMyAssetClasses = false;
                        }

                        if (model.sHdSectionHdTicketCustomWorkflowUrlEnabled)
                        {
                            hdsection.sHdSectionHdTicketCustomWorkflowUrl = model.sHdSectionHdTicketCustomWorkflowUrl;
                        }

                        if (model.UseFeedbackEnabled)
                        {
                            hdsection.UseFeedback = model.UseFeedback;
                            // Enabling feedback with an empty URL, or disabling feedback, clears
                            // CustomFeedbackUrl to null; the URL is kept only when feedback is on
                            // and a URL was entered.
                            if (model.UseFeedback && !string.IsNullOrEmpty(model.CustomFeedbackUrl))
                            {
                                hdsection.CustomFeedbackUrl = model.CustomFeedbackUrl;
                            }
                            else
                            {
                                hdsection.CustomFeedbackUrl = null;
                            }
                        }

                        // All ten notification flags are copied together under one enabled flag,
                        // so a bulk edit cannot change just one of them.
                        if (model.sendNotificationsEnabled)
                        {
                            hdsection.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketCreated = model.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketCreated;
                            hdsection.NotificationSettings.bHdSectionPersonNotifySolverOnNewMessageReceived = model.NotificationSettings.bHdSectionPersonNotifySolverOnNewMessageReceived;
                            hdsection.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketPassed = model.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketPassed;
                            hdsection.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketOpen = model.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketOpen;
                            hdsection.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = model.NotificationSettings.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged;
                            hdsection.NotificationSettings.bNotifySolverOnHdTicketReturnedToOperators = model.NotificationSettings.bNotifySolverOnHdTicketReturnedToOperators;
                            hdsection.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketCreated = model.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketCreated;
                            hdsection.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged = model.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged;
                            hdsection.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketResolved = model.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketResolved;
                            hdsection.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen = model.NotificationSettings.bHdSectionPersonNotifyUserOnHdTicketSolverOpen;
                        }

                        if (model.ChangeIconEnabled)
                        {
                            hdsection.LibraryIconId = model.LibraryIconId;
                        }

                        // Only custom column values marked as enabled are applied, matched by the
                        // column's sColumn name; a value whose column the section lacks is
                        // silently skipped.
                        foreach (var item in model.CustomCols.Values)
                        {
                            if (item.ValueEnabled)
                            {
                                // The loop rescans the sequence with ElementAt on each step and
                                // stops at the first column with the same name.
                                for (int i = 0; i < hdsection.CustomCols.Values.Count(); i++)
                                {
                                    if (hdsection.CustomCols.Values.ElementAt(i).Column.sColumn == item.Column.sColumn)
                                    {
                                        hdsection.CustomCols.Values.ElementAt(i).Value = item.Value;
                                        break;
                                    }
                                }                                
                            }
                        }
                    }

                    // This runs for every non-home-page section only when the form sent
                    // SectionFolders, so a missing value keeps the section's current folders.
                    if (model.SharepointFolders?.SectionFolders != null)
                    {
                        hdsection.KnowledgeSharepointFolders = model.SharepointFolders.SectionFolders;
                    }
                    // Each section is saved by its own call inside the loop, so the sections are
                    // written one after another rather than in a single batch.
                    tHdSection.CreateOrUpdate(hdsection);
                    if (model.sendNotificationsEnabled)
                    {
                        // Template updates run after the section is saved and only when
                        // notifications were enabled in the form.
                        foreach (NotificationKind item in Enum.GetValues(typeof(NotificationKind)))
                        {
                            // The enum's numeric value indexes CustomNotifications, so that list
                            // must hold an entry at every NotificationKind value's position.
                            EditNotificationModel.Update(sectionId, item.ToString(), model.CustomNotifications[(int)item]);
                        }
                    }
                }

            }
            #endregion
            
            // A popup edit is closed by redirecting to the empty popup page with closeDialog set;
            // otherwise the user returns to the section index.
            if (isPopup)
            {
                return RedirectToAction("Index", "PopupEmpty", new { closeDialog = true });
            }
            else
            {
                return RedirectToAction("Index", "Sections");
            }
        }

        #region SLA
        /// <summary>
        /// Deletes SLA rights for the given section id string; an empty or null value does nothing,
        /// and an empty response is returned in both cases.
        /// </summary>
        [HttpPost]
        public ActionResult RemoveSlasRights(string sectionsId)
        {
            if (!string.IsNullOrEmpty(sectionsId))
            {
                SectionRight.DeleteSlaRightsBySectionIds(sectionsId);
            }

            return new EmptyResult();
        }
        #endregion

        /// <summary>
        /// The tree modal and its expand and search endpoints require only the SD module, so these
        /// actions are reachable beyond the administrator roles named on the class.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult SectionsTree(int? currentSectionId, string associatedComboName = "", bool allowWorkWithDirectoriesAndTarget = false, bool showLocalizedNames = true, bool hideMainPageLinks = false,
            int requiredSectionRoles = 0, int requesterId = 0, bool isForMove = false)
        {
            // For a move, the role mask comes from the section service, limiting valid targets;
            // otherwise 0 is passed and no move-target filter is applied.
            var sectionsTreeModel = new SectionsTreeModel(currentSectionId, false, showLocalizedNames, associatedComboName, allowWorkWithDirectoriesAndTarget,
                0, hideMainPageLinks, requiredSectionRoles, requesterId, isForMove ? sectionService.GetMoveTargetSectionRoles() : 0);

            ViewBag.HideMainPageLinks = hideMainPageLinks;

            return PartialView("_SectionsTreeModal", sectionsTreeModel);
        }

        /// <summary>
        /// Returns the children of one node as JSON. Large child lists are split: the first request
        /// returns up to 250 nodes, and a later request with loadNextChildren returns the
        /// remainder.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public JsonResult ExpandSectionsTree(int sectionId, bool showRemoved, string associatedComboName = "", bool allowWorkWithDirectoriesAndTarget = false, bool showLocalizedNames = true,
            int requiredSectionRoles = 0, bool loadNextChildren = false, int requesterId = 0, int moveTargetRoles = 0)
        {
            // The currentSectionId argument is null here and sectionId is the parent whose
            // children are loaded; the model's sections list is taken directly.
            var sections = new SectionsTreeModel(null, showRemoved, showLocalizedNames, associatedComboName, allowWorkWithDirectoriesAndTarget, sectionId, false, requiredSectionRoles, requesterId, moveTargetRoles)
                                .sections;
            IEnumerable<SectionInTree> sectionsNodes = sections;
            
            if (loadNextChildren)
            {
                // Everything after the first 250 is returned at once, so with 600 children the
                // second call yields 350 nodes and no further placeholder.
                sectionsNodes = sections.Skip(250);
            }
            else if (sections.Count > 250)
            {
                // With more than 250 children, the first 250 are followed by a placeholder whose
                // id and key are the negated parent id, for example -42 under parent 42. It cannot
                // be dropped on or lazily expanded, and its showMore flag tells the client to
                // request the rest; exactly 250 children produce no placeholder.
                sectionsNodes = sections.Take(250).Append(new SectionInTree
                {
                    id = -sectionId,
                    pId = sectionId,
                    key = -sectionId,
                    title = Localization.ShowMore + " " + Localization.Dots,
                    name = Localization.ShowMore + " " + Localization.Dots,
                    icon = SectionsTreeModel.GetTreeIconHtml(null),
                    drop = false,
                    lazy = false,
                    showMore = true
                });
            }
            return new JsonResult(sectionsNodes);
        }

        /// <summary>
        /// Empty search text reloads the normal tree around currentSectionId; any other text runs a
        /// search with the same role and requester filters.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public JsonResult SearchSectionsInTree(string text, int? currentSectionId, bool showLocalizedNames = true, bool hideMainPageLinks = false, int requiredSectionRoles = 0, int requesterId = 0, int moveTargetRoles = 0)
        {
            List<SectionInTree> sections = null;

            if (string.IsNullOrEmpty(text))
            {
                sections = new SectionsTreeModel(currentSectionId, false, showLocalizedNames, null, false, 0, hideMainPageLinks, requiredSectionRoles, requesterId, moveTargetRoles)
                    .sections;
            }
            else
            {
                sections = SectionsTreeModel.SearchSections(text, showLocalizedNames, hideMainPageLinks, requiredSectionRoles, requesterId, moveTargetRoles);
            }
            // An empty result is padded with one blank node with id 0, so the client always
            // receives at least one element.
            if (!sections.Any())
            {
                sections.Add(new SectionInTree
                {
                    id = 0,
                    name = "",
                    icon = null,
                    drop = false,
                    lazy = false,
                    key = 0,
                    title = string.Empty
                });
            }
            return new JsonResult(sections);
        }

        /// <summary>
        /// Streams the exported XML as a download. Without a sectionId the file is named after all
        /// services; the timestamp uses the server's local time in yyyyMMdd-HHmm form.
        /// </summary>
        public FileStreamResult DownloadSection(int? sectionId, bool includeSubTree)
        {
            // If the id does not resolve to a section, the name is null and the file name starts
            // directly with "-".
            var sectionName = sectionId.HasValue ? Models.Database.tHdSection.Get(sectionId.Value)?.sHdSectionShort : Localization.AllServices;
            var fileName = sectionName + "-" + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".xml";
            return new FileStreamResult(Sections.Export(sectionId, includeSubTree), "application/xml") { FileDownloadName = fileName };
        }

        /// <summary>
        /// First import step: parses and validates the upload without applying it, then shows the
        /// result view with the import command only when validation passed.
        /// </summary>
        [HttpPost]
        public ActionResult CheckImport(IFormFile file, int? parentSectionId)
        {
            // A missing or zero-length upload yields a 400 response instead of a parse attempt.
            if (file == null || file.Length == 0)
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest);
            }

            // DTD processing is prohibited and no resolver is set, so the document cannot pull in
            // external entities or resources while being read.
            var xmlReaderSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };

            using (var stream = file.OpenReadStream())
            using (var reader = XmlReader.Create(stream, xmlReaderSettings))
            {
                var serializer = new XmlSerializer(typeof(MimerexConfigurationXmlModel));
                // The whole file is deserialized into the configuration model; XML that does not
                // match the model makes Deserialize throw and the action fails.
                var config = (MimerexConfigurationXmlModel)serializer.Deserialize(reader);
                // Validation takes the target parent and the current person, so the same file can
                // validate differently depending on where and by whom it is imported.
                var importViewModel = Sections.ValidateBeforeImport(parentSectionId, config, PersonPrincipal.CurrentPersonId);

                importViewModel.BuildHtml(false);

                importViewModel.FileName = Path.GetFileName(file.FileName);

                if (importViewModel.Valid)
                {
                    ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.ImportSections);
                }

                // A fresh GUID keys the cached configuration, and the view carries it back so
                // Import can find the same parsed data without another upload.
                importViewModel.XmlGuid = Guid.NewGuid().ToString();
                // The entry is cached with a lifetime of 60, in whatever units CacheUtil uses;
                // after it expires, Import can no longer find it.
                CacheUtil.UpdateOrCreateItem(CacheIdUtils.SectionImportModel(importViewModel.XmlGuid), config, 60);
                importViewModel.ParentSectionId = parentSectionId;

                return View(importViewModel);
            }
        }

        /// <summary>
        /// Second import step: reads the configuration cached by CheckImport under xmlGuid and
        /// applies it under parentSectionId.
        /// </summary>
        public JsonResult Import(int? parentSectionId, string xmlGuid)
        {
            // A cache miss, whether from expiry or an unknown GUID, returns result 1 with the
            // SectionImportFileTooLarge text instead of importing.
            if (!CacheUtil.TryGetFromCache(CacheIdUtils.SectionImportModel(xmlGuid), out MimerexConfigurationXmlModel config))
            {
                var stringResult = new { result = 1, text = Localization.SectionImportFileTooLarge };
                return Json(stringResult);
            }
            // The import result is rendered to HTML and logged before only its HtmlInfo is
            // returned to the client.
            var importViewModel = Sections.Import(parentSectionId, config, PersonPrincipal.CurrentPersonId);

            importViewModel.BuildHtml(true);
            importViewModel.LogImport();

            return Json(importViewModel.HtmlInfo);
        }

        /// <summary>
        /// Responses are never cached and the anti-forgery token is required; this action also
        /// allows solver roles beyond the class-level list.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ResponseCache(Location = ResponseCacheLocation.None, Duration = 0, NoStore = true, VaryByQueryKeys = new[] { "*" })]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager,SolverTeam,ExceptionalSolver", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult GetSectionsNames(SectionsListModel model)
        {
            // The grid type string picks the grid implementation that reads the selection; any
            // other value keeps the grid that came with the bound model.
            if (model.GridType == "Knowledge")
            {
                model.SectionsGrid = new KnowledgeSectionsList();
            }
            else if (model.GridType == "News")
            {
                model.SectionsGrid = new NewsHdSectionList();
            }

            // The selection is read under the "SectionsGrid" name before the keys are used.
            model.SectionsGrid.LoadSelected("SectionsGrid");
            // Each selected key is parsed with int.Parse, so a non-numeric key throws; names are
            // resolved in the current person's locale.
            var result = sectionService.GetSectionNames(model.SectionsGrid.SelectedKeyValues.Select(int.Parse).ToList(), PersonPrincipal.CurrentPerson.LocaleId());
            var sectionsIds = new List<string>();
            // Non-empty names return the selected keys with the "-1" entry removed; an empty
            // result returns the single id "-1" instead.
            if (result != "")
            {
                sectionsIds = model.SectionsGrid.SelectedKeyValues.Where(k => k != "-1").ToList();
            }
            else
            {
                sectionsIds.Add("-1");
            }
            return Json(new { result, sectionIds = sectionsIds });
        }

        /// <summary>
        /// Answers true or false as JSON: whether any ticket rules related to the section lie
        /// outside its subtree, with includeSubTree passed through to the service.
        /// </summary>
        public ActionResult ExistsRelatedTicketRulesOutOfSubtree(int sectionId, bool includeSubTree)
        {
            var result = sectionService.GetRelatedTicketRulesOutOfSectionSubtree(sectionId, includeSubTree).Any();
            return Json(result);
        }
        
    }
}
