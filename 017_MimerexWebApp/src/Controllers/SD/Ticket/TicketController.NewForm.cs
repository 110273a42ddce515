/*
 * Builds the new-ticket form and rebuilds it when the requester changes service. The GET NewAsync
 * picks one of four ways to build a RecordTicketModel: from a template, from a linked ticket, from
 * a phone number, or blank with optional objects. It then layers on guest contacts, an access
 * check, an optional external redirect, the signature, section and SLA resolution, columns and
 * form sections, and renders the view. ChangeSectionAsync rebuilds the columns for a newly chosen
 * section and returns them as JSON with a rendered partial. The POST NewAsync forwards posted
 * values to the GET overload.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Nodes;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Models.SD;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Mappers.SD.Ticket;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.ViewModels.Admin.FormEditor;
using Mimerex.WebApp.ViewModels.Common;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Mimerex.WebApp.ViewModels.SD.Ticket.TicketRelation;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;
using Markdig;
using Microsoft.Data.SqlClient;
using Microsoft.AspNetCore.Authorization;
using HtmlAgilityPack;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    public partial class TicketController : Infrastructure.Controller
    {
        /// <summary>
        /// Returns a portal redirect for section folders, an external redirect when the section
        /// defines its own new-ticket URL, or the form view. Throws Forbidden when the access rule
        /// below fails.
        /// </summary>
        public async Task<ActionResult> NewAsync(int? linkedTicketId, int? relCompositeId, bool? copyValues, int? personId, int? ticketTemplateId, CancellationToken cancellationToken, string objects = null, int? sectionId = null, int? slaId = null, string phoneNumber = null)
        {
            // Filled only in the objects branch when the caller fixed neither section nor SLA. It
            // is read later in the section and SLA resolution step.
            var sectionSla = new NodeSectionSlaStruct { hasSection = false, hasSla = false };
            // A section folder cannot hold tickets, so the user is sent to the portal opened at
            // that section.
            if (sectionId.HasValue && tHdSection.IsItSectionFolder(sectionId.Value))
            {
                return RedirectToAction("Index", "Portal", new { sectionId });
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/requests/new-request");

            // An explicit template wins; otherwise the section's default template is used, which
            // may still be null, leaving the template branch untaken.
            if (!ticketTemplateId.HasValue && sectionId.HasValue)
            {
                ticketTemplateId = tHdSection.GetDefaultTemplateId(sectionId.Value);
            }

            // This default relation is set on every branch's model. Only a linked ticket with a
            // positive relCompositeId replaces it.
            var relation = TicketRelationMapper.ToTicketRelationViewModel(_ticketRelationService.GetRelationModel());

            RecordTicketModel model;
            // The template branch is skipped when copyValues is true, so copying from a linked
            // ticket takes precedence over any template.
            if (ticketTemplateId.HasValue && !copyValues.GetValueOrDefault())
            {
                // The template constructor needs a non-null requester, so the current user fills
                // the gap.
                if (!personId.HasValue)
                {
                    personId = PersonPrincipal.CurrentPersonId;
                }
                model = new RecordTicketModel(ticketTemplateId.Value, personId.Value);
                model.ViewModel.Relation = relation;
                if (sectionId.HasValue)
                {
                    model.SetSectionId(sectionId.Value);
                }
                if (linkedTicketId.HasValue)
                {
                    model.ViewModel.LinkedTicketId = linkedTicketId.Value;
                    model.ViewModel.LinkedTicketTagName = model.LinkedTicketTagName;
                    // A lifted comparison with null is false, so only a positive composite id
                    // replaces the default relation.
                    if (relCompositeId > 0)
                    {
                        model.ViewModel.Relation = TicketRelationMapper.ToTicketRelationViewModel(_ticketRelationService.GetByCompositeId(relCompositeId.Value));
                    }
                }
            }
            else if (linkedTicketId.HasValue)
            {
                // The section and person passed here may be null; copyValues decides whether the
                // linked ticket's values are copied.
                model = new RecordTicketModel(linkedTicketId.Value, copyValues.GetValueOrDefault(), personId, sectionId);
                model.ViewModel.Relation = relation;
                if (relCompositeId > 0)
                {
                    model.ViewModel.Relation = TicketRelationMapper.ToTicketRelationViewModel(_ticketRelationService.GetByCompositeId(relCompositeId.Value));
                }
            }
            else if (!string.IsNullOrEmpty(phoneNumber))
            {
                model = new RecordTicketModel(phoneNumber);
                model.ViewModel.Relation = relation;
            }
            else
            {
                // objects is a comma-separated id list. Only a single id can set the requester:
                // the asset's responsible person first, else the person tied to that subnode, with
                // 0 meaning none. For example, "15" may change personId, while "15,16" leaves it
                // as given.
                if (!string.IsNullOrEmpty(objects))
                {
                    var objectIds = objects.Split(',');
                    if (objectIds.Length == 1)
                    {
                        int objectId = int.Parse(objectIds[0]);
                        int subNodePersonId = tPerson.GetPersonIdBySubNodeId(objectId);
                        int responsiblePersonId = _objectService.GetPersonResponsibleForAssetId(objectId);
                        if (responsiblePersonId != 0)
                        {
                            personId = responsiblePersonId;
                        }
                        else if (subNodePersonId != 0)
                        {
                            personId = subNodePersonId;
                        }
                    }
                    if (!sectionId.HasValue && !slaId.HasValue)
                    {
                        // personId falls back to 0 when neither the caller nor the single-object
                        // lookup supplied one.
                        sectionSla = NodeSectionSla.GetSectionSLAFromObjects(objects, personId.GetValueOrDefault());
                    }
                }
                model = new RecordTicketModel(personId, sectionId);
                model.ViewModel.Relation = relation;
                // Marks that objects were given, so their SLA should be kept.
                model.ViewModel.KeepSlaForObject = !string.IsNullOrEmpty(objects);
            }

            // Only objects accessible to the user are kept; copied tickets skip this.
            if (!string.IsNullOrEmpty(objects) && !copyValues.GetValueOrDefault())
            {
                model.ViewModel.Objects = _ticketService.GetAccessibleObjectIds(objects);
            }

            // Cached contact details are copied only when the requester is the guest person, so
            // guest requests show the entered contact data.
            CacheUtil.TryGetFromCache<UserContactsModel>(CacheIdUtils.UserContactDetails(), out var contacts);
            if (contacts != null && model.ViewModel.liHdTicketUserPersonId == tPerson.GetGuestPersonId())
            {
                model.ViewModel.RequesterContacts.sPerson = contacts.sPerson;
                model.ViewModel.RequesterContacts.sPersonEmail = contacts.sPersonEmail;
                model.ViewModel.RequesterContacts.Email2 = contacts.Email2;
                model.ViewModel.RequesterContacts.sPersonPhone = contacts.sPersonPhone;
                model.ViewModel.RequesterContacts.Phone2 = contacts.Phone2;
                model.ViewModel.RequesterContacts.sPersonMobile = contacts.sPersonMobile;
                model.ViewModel.RequesterContacts.sPersonCompany = contacts.sPersonCompany;
                model.ViewModel.RequesterContacts.sPersonDepartment = contacts.sPersonDepartment;
                model.ViewModel.RequesterContacts.sPersonOffice = contacts.sPersonOffice;
                model.ViewModel.RequesterContacts.sPersonWorkPosition = contacts.sPersonWorkPosition;
                model.ViewModel.RequesterContacts.mPersonContact = contacts.mPersonContact;
            }

            ViewBag.canUseTemplates = true;

            // Unless copying, a user who is neither a solver team member nor an operator in any
            // section may only create tickets for themselves. The requester checked is personId if
            // given, else the model's requester. For example, a plain requester passing another
            // personId gets 403.
            if (!copyValues.GetValueOrDefault()
                && !PersonRights.IsAnySectionSolverTeamMember(PersonPrincipal.CurrentPersonId)
                && !PersonRights.IsAnySectionRoleMember(PersonPrincipal.CurrentPersonId, PersonRights.SectionRoles.Operator)
                && (personId ?? model.ViewModel.liHdTicketUserPersonId) != PersonPrincipal.CurrentPersonId)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessIsDenied);
            }

            // A section can replace this form with its own URL; the section id and current person
            // are passed along, except when copying.
            if (model.Section != null && !string.IsNullOrEmpty(model.Section.sHdSectionNewHdTicketUrl) && !copyValues.GetValueOrDefault())
            {
                return Redirect(UrlHelper.Content(model.Section.sHdSectionNewHdTicketUrl, new { sectionId = model.Section.iHdSectionId, personId = PersonPrincipal.CurrentPersonId }));
            }

            // The signature is chosen per section, or per the requester's last used service when
            // the model has no section.
            model.ViewModel.UserSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(0,
                model.Section != null ? model.Section.iHdSectionId : tPerson.GetLastUsedService(model.ViewModel.liHdTicketUserPersonId));

            // A missing signature leaves both fields empty. Otherwise the solver message starts
            // with a line break followed by the signature, its inline images bound to the solver
            // upload id.
            if (string.IsNullOrEmpty(model.ViewModel.UserSignature))
            {
                model.ViewModel.UserSignature = string.Empty;
                model.ViewModel.MessageForSolver = string.Empty;
            }
            else
            {
                model.ViewModel.MessageForSolver = "<br />" + AttachmentHelper.InsertIntextImageTemporaryToHtml(model.ViewModel.UserSignature, model.ViewModel.Solver_UniqueUploadId);
            }

            if (!string.IsNullOrEmpty(model.ViewModel.UserSignature))
            {
                // The line break is prepended only when the description is empty, then the
                // signature is appended.
                model.ViewModel.RequestDescription += (string.IsNullOrEmpty(model.ViewModel.RequestDescription) ? "<br />" : "") + model.ViewModel.UserSignature;
                var descriptionTemp = model.ViewModel.RequestDescription;

                // The processed description comes back through the out parameter and replaces the
                // current one. Inline images are then bound to the requester's upload id.
                tAct.GetAttachmentsNotImagesWithCID(model.ViewModel.RequestDescription, model.ViewModel.RequestDescription, new List<tDocument>(), out descriptionTemp);

                model.ViewModel.RequestDescription = descriptionTemp;
                model.ViewModel.RequestDescription = AttachmentHelper.InsertIntextImageTemporaryToHtml(model.ViewModel.RequestDescription, model.ViewModel.UniqueUploadId);
            }

            // Section and SLA are resolved in order. When copying, request parameters are used,
            // with 0 when absent. Next comes an object-derived section and SLA. Otherwise the
            // requester's last used service is used if the model has no section.
            if (copyValues.GetValueOrDefault())
            {
                model.SetRequesterId(personId.GetValueOrDefault(0));
                model.SetSectionId(sectionId.GetValueOrDefault(0));
                model.ViewModel.liHdTicketSlaId = slaId ?? 0;
            }
            else if (sectionSla.hasSection && sectionSla.section != null)
            {
                model.SetSectionId(sectionSla.section.iHdSectionId);
                if (sectionSla.hasSla && sectionSla.sla != null)
                {
                    model.ViewModel.liHdTicketSlaId = sectionSla.sla.iSlaId;
                    model.ViewModel.TemplateSlaUsed = true;
                }
            }
            else if (model.ViewModel.liHdTicketHdSectionId == 0)
            {
                int lastUsedSectionId = tPerson.GetLastUsedService(model.ViewModel.liHdTicketUserPersonId);
                model.SetSectionId(lastUsedSectionId);
                // A default SLA is looked up only for a real section id. The new state is set only
                // when that section has no default template.
                if (lastUsedSectionId > 0)
                {
                    var defaultSla = tSla.GetDefaultSla(model.ViewModel.liHdTicketUserPersonId, lastUsedSectionId, 0);
                    if (defaultSla != null)
                    {
                        model.ViewModel.liHdTicketSlaId = defaultSla.iSlaId;
                    }
                    if (model.Section?.DefaultTicketTemplateId == null)
                    {
                        model.SetNewState();
                    }
                }
            }

            // Any path that leaves the SLA at 0 tries the default SLA for the requester and
            // current section. It stays 0 when none exists.
            if (model.ViewModel.liHdTicketSlaId == 0)
            {
                var sla = tSla.GetDefaultSla(model.ViewModel.liHdTicketUserPersonId, model.ViewModel.liHdTicketHdSectionId, 0);
                model.ViewModel.liHdTicketSlaId = sla == null ? 0 : sla.iSlaId;
            }

            // Columns already filled by a constructor are kept.
            model.ViewModel.Columns = model.ViewModel.Columns ?? tHdSection.NewTicketTypeColumns(model.ViewModel.liHdTicketHdSectionId);

            model.ViewModel.CustomDescriptionFieldName = await _sectionService.GetDescriptionFieldNameAsync(model.ViewModel.liHdTicketHdSectionId, true, cancellationToken);

            // The section's default template applies only when the caller passed no template. The
            // argument tells it whether objects are present.
            if (model.Section?.DefaultTicketTemplateId != null && !ticketTemplateId.HasValue)
            {
                model.FillWithDefaultTemplate(!string.IsNullOrEmpty(model.ViewModel.Objects), null);
                model.ViewModel.IsTemplateUsed = true;
            }

            int languageId = PersonPrincipal.CurrentPerson.LocaleId();
            // Form sections are loaded for the final section in the current user's language.
            var sectionFormSections = await _newTicketSectionFormService.GetFormSectionsAsync(model.ViewModel.liHdTicketHdSectionId, languageId, cancellationToken);
            await model.ViewModel.PrepareFormDataAsync(languageId, sectionFormSections?.ToList(), cancellationToken, true);

            // Unregistered-user mode is dropped when the guest person is a requester in no
            // section.
            if (model.ViewModel.UnregisteredUser && !tPerson.IsAnySectionRequester(tPerson.GetGuestPersonId()))
            {
                model.ViewModel.UnregisteredUser = false;
            }

            if (!model.ViewModel.SolverPersonId.HasValue)
            {
                // The view expects a number, so an unset solver becomes 0.
                model.ViewModel.SolverPersonId = 0;
            }

            model.SetFormCaption(model.Section?.TicketTypeId);

            // Linked tickets get a different command set than plain new tickets.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(
                linkedTicketId.HasValue ? CommandsForPage.NewLinkedTicket : CommandsForPage.NewTicket,
                model.ViewModel.liHdTicketUserPersonId, model.ViewModel.liHdTicketHdSectionId, null);

            // Clearing ModelState makes the view render the model's values rather than the values
            // posted in the request.
            ModelState.Clear();

            return View(model.ViewModel);
        }

        #region POST

        /// <summary>
        /// Return partial view for reloaded section columns
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> ChangeSectionAsync(RecordTicketViewModel data, int targetTicketTemplate, bool useTargetTicketTemplate, CancellationToken cancellationToken)
        {
            // A fresh model is built for the posted requester and section. Posted upload ids and
            // objects are copied onto it so existing uploads stay attached.
            var sectionId = (int?)data.liHdTicketHdSectionId;
            RecordTicketModel model = new RecordTicketModel(data.liHdTicketUserPersonId, sectionId);
            model.ViewModel.Relation = TicketRelationMapper.ToTicketRelationViewModel(_ticketRelationService.GetRelationModel());

            model.ViewModel.UserSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(0,
                model.Section != null ? model.Section.iHdSectionId : tPerson.GetLastUsedService(model.ViewModel.liHdTicketUserPersonId));

            model.ViewModel.CustomDescriptionFieldName = await _sectionService.GetDescriptionFieldNameAsync(sectionId ?? 0, true, cancellationToken);

            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/move-to-another-service");

            model.ViewModel.UniqueUploadId = data.UniqueUploadId;
            model.ViewModel.Solver_UniqueUploadId = data.Solver_UniqueUploadId;

            model.ViewModel.Objects = _ticketService.GetAccessibleObjectIds(data.Objects);

            // A positive target template overrides the section default on this model instance
            // only.
            if (targetTicketTemplate > 0 && model.Section != null) model.Section.DefaultTicketTemplateId = targetTicketTemplate;

            model.ViewModel.Columns = tHdSection.NewTicketTypeColumns(data.liHdTicketHdSectionId);

            // With a template, the filled template model replaces the posted data. The next branch
            // keeps the posted data, carrying over values of columns that exist in the new
            // section. The last branch replaces data with the fresh model and appends the
            // signature.
            if (model.Section?.DefaultTicketTemplateId != null && useTargetTicketTemplate) // use template defaults
            {
                model.FillWithDefaultTemplate();

                data = model.ViewModel;
                data.IsTemplateUsed = true;
            }
            else if (!useTargetTicketTemplate)  // we want to keep some template values, when asked (for example attachments)
            {
                // model2 parses the posted custom column values. Only columns whose id exists in
                // the new section are carried over. For example, old columns 3 and 5 with new
                // columns 5 and 8 give column 5 its old value as ValueFromTemplate, while 8 keeps
                // its default.
                var model2 = new RecordTicketModel(data);
                model2.PrepareCustomColumns(HttpContext, ModelState);

                var newSectionColumns = model.ViewModel.Columns.Select(t => t.ColumnId).ToList();
                var columns = model2.CustomColumns.Values.Where(x => newSectionColumns.Contains(x.Column.iColumnId)).ToList();
                var oldColumns = model.ViewModel.Columns.ToList();
                foreach (var c in columns)
                {
                    var additional = model.ViewModel.Columns.First(d => d.ColumnId == c.Column.iColumnId);
                    if (additional != null)
                    {
                        // Removing and re-adding moves the column to the end, so the OrderBy below
                        // restores the display order.
                        oldColumns.Remove(additional);
                        additional.ValueFromTemplate = c.Value;
                        oldColumns.Add(additional);
                    }
                }
                data.Columns = oldColumns.OrderBy(x => x.Order);
            }
            else
            {
                data = model.ViewModel; //because model.ViewModel.Columns was overwritten
                if (!string.IsNullOrEmpty(data.UserSignature))
                {
                    data.RequestDescription += (string.IsNullOrEmpty(data.RequestDescription) ? "<br />" : "") + data.UserSignature;
                    var descriptionTemp = data.RequestDescription;

                    tAct.GetAttachmentsNotImagesWithCID(data.RequestDescription, data.RequestDescription, new List<tDocument>(), out descriptionTemp);

                    data.RequestDescription = descriptionTemp;
                    data.RequestDescription = AttachmentHelper.InsertIntextImageTemporaryToHtml(data.RequestDescription, data.UniqueUploadId);
                }
            }

            // In every branch the SLA comes from the freshly built model, not from the posted
            // data.
            data.liHdTicketSlaId = model.ViewModel.liHdTicketSlaId;

            int languageId = PersonPrincipal.CurrentPerson.LocaleId();
            var sectionFormSections = await _newTicketSectionFormService.GetFormSectionsAsync(model.ViewModel.liHdTicketHdSectionId, languageId, cancellationToken);
            await data.PrepareFormDataAsync(languageId, sectionFormSections?.ToList(), cancellationToken, true);

            ModelState.Clear();

            var signature = model.ViewModel.UserSignature;
            // The signature is returned separately with its inline images bound to the solver
            // upload id, so the client can place it.
            signature = AttachmentHelper.InsertIntextImageTemporaryToHtml(signature, data.Solver_UniqueUploadId);

            // The client receives the rendered columns plus script, solver, template flag and
            // signature, and updates the form without a page reload.
            return Json(new
            {
                renderedView = RenderPartialView("~/Views/Ticket/_NewTicketFromCatalogColumns.cshtml", data, new ViewDataDictionary(ViewData)),
                javaScript = data.Javascript,
                solverPersonId = data.SolverPersonId,
                isTemplateUsed = data.IsTemplateUsed,
                solverGroupId = data.SolverGroupId,
                userSignature = signature
            });
        }

        [HttpPost]
        [RequireMode("objects")]
        public async Task<ActionResult> NewAsync(PostNewTicketViewModel model, CancellationToken cancellationToken)
        {
            // The posted fields map one-to-one onto the GET overload's parameters. The help URL is
            // set again after that call returns.
            var result = await NewAsync(model.LinkedTicketId, model.RelCompositeId, model.CopyValues, model.PersonId,
                model.TicketTemplateId, cancellationToken, model.Objects, model.SectionId, model.SlaId, model.PhoneNumber);
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/new-request");
            return result;
        }


        #endregion
    }
}
