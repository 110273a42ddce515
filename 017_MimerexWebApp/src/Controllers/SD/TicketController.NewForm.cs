/*
 * Builds the form for a new service request and rebuilds it when the request moves to another
 * section. The GET New action first picks one way to seed a RecordTicketModel from its query
 * arguments: from a template, from a linked ticket, from a phone number, or from a requester and
 * section derived from listed objects. It then adds cached guest contacts, a requester access
 * check, the signature, section and SLA defaults, the default template and shared form data before
 * rendering. ChangeSection either refills the form from the new section's template or carries over
 * custom column values the new section shares, and returns the rendered columns as JSON. The POST
 * New passes its posted fields to the GET New.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml.Linq;
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Nodes;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Infrastructure.Controller
    {
        /// <summary>
        /// The relation the new ticket is to have, as the form takes it.
        /// </summary>
        private static ViewModels.SD.Ticket.TicketRelation.TicketRelationViewModel ToRelationViewModel(RelationModel relation) => new()
        {
            RelationBeginName = relation.RelationBeginName,
            RelationTypeId = relation.RelationTypeId,
            RelationId = relation.RelationId,
            InvalidInputTextTicketBegin = relation.InvalidInputTextTicketBegin,
            InvalidInputTextTicketEnd = relation.InvalidInputTextTicketEnd,
            BeginTicketId = relation.BeginTicketId,
            EndTicketId = relation.EndTicketId,
            EndTicketName = relation.EndTicketName
        };

        /// <summary>
        /// Branch order decides the seed: a template without copyValues comes first, then a linked
        /// ticket, then a phone number, and last an objects list or the bare requester and section.
        /// </summary>
        public async System.Threading.Tasks.Task<ActionResult> New(int? linkedTicketId, int? relCompositeId, bool? copyValues, int? personId, int? ticketTemplateId, string objects = null, int? sectionId = null, int? slaId = null, string phoneNumber = null)
        {
            // Every branch of the if/else chain below assigns model, so later steps can rely on
            // it.
            RecordTicketModel model;
            var slaSectionData = new NodeSectionSlaStruct() { hasSection = false, hasSla = false };

            // A section folder can't take requests, so the caller is sent to the portal index with
            // that id as serviceId.
            if (sectionId != null && tHdSection.IsItSectionFolder(sectionId.Value))
            {
                return RedirectToAction("Index", "Portal", new { serviceId = sectionId });
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/requests/new-request");

            if (ticketTemplateId==null && sectionId != null)
            {
                ticketTemplateId = tHdSection.GetDefaultTemplateId((sectionId.Value));
            }


            // copyValues true bypasses this branch even when a template is known, so copying goes
            // to the linked-ticket branch or falls through to the phone or objects branch.
            if (ticketTemplateId != null && copyValues != true)
            {
                if (personId == null)
                {
                    // With no requester given, the signed-in person becomes the requester of the
                    // template-based form.
                    personId = PersonPrincipal.CurrentPersonId;
                }
                model = new RecordTicketModel(ticketTemplateId.Value, personId.Value);

                if (sectionId != null)
                {
                    model.SetSectionId(sectionId.Value);
                }

                if (linkedTicketId != null)
                {
                    model.ViewModel.LinkedTicketId = linkedTicketId.Value;
                    model.ViewModel.LinkedTicketTagName = model.LinkedTicketTagName;
                    // A composite id of 0 or below means no relation, so the form gets none.
                    if (relCompositeId != null && relCompositeId>0)
                    {
                        model.ViewModel.Relation = ToRelationViewModel(RelationModel.GetByCompositeId(relCompositeId.Value));
                    }
                }
            }
            else if (linkedTicketId != null)
            {
                // Both a null and a false copyValues reach the constructor as false.
                model = new RecordTicketModel(linkedTicketId.Value, copyValues == true, personId, sectionId);
                
                if (relCompositeId != null && relCompositeId > 0)
                {
                    model.ViewModel.Relation = ToRelationViewModel(RelationModel.GetByCompositeId(relCompositeId.Value));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    // The phone number alone seeds the model; personId and sectionId are not
                    // passed to it here.
                    model = new RecordTicketModel(phoneNumber);
                }
                else
                {
                    var objectId = 0;
                    
                    if (!string.IsNullOrEmpty(objects))
                    {
                        // objects is a comma-separated id list. The requester is set only when
                        // exactly one id is given, and int.Parse throws FormatException on a
                        // non-numeric entry.
                        var objs = objects.Split(',');
                        //if one asset -> set requester
                        if (objs.Length == 1)
                        {
                            //asset id
                            objectId = int.Parse(objs[0]);
                            var personIdByObject = tPerson.GetPersonIdBySubNodeId(objectId);
                            // The asset's responsible person wins over the person linked to the
                            // sub-node. For example, responsible 12 and linked 7 give personId 12;
                            // responsible 0 and linked 7 give 7; both 0 keep the personId
                            // argument.
                            var assetPersonId = objectService.GetPersonResponsibleForAssetId(objectId);
                            //responsible has priority to person
                            if (assetPersonId != 0)
                                personId = assetPersonId;
                            else if (personIdByObject != 0)
                            {
                                personId = personIdByObject;
                            }
                        }

                        //SLA for asset
                        if (!sectionId.HasValue && !slaId.HasValue)
                        {
                            slaSectionData = NodeSectionSla.GetSectionSLAFromObjects(objects,personId??0);
                        }
                    }

                    // personId may still be null here when no single object produced a requester.
                    model = new RecordTicketModel(personId, sectionId);
                    model.ViewModel.KeepSlaForObject = !String.IsNullOrEmpty(objects);
                }
            }

            // When copying values, the objects list is not replaced here; otherwise only the ids
            // that GetAccessibleObjectIds returns are kept.
            if (!string.IsNullOrEmpty(objects) && copyValues != true)
                model.ViewModel.Objects = ticketService.GetAccessibleObjectIds(objects);

            //contact user setting from cache
            CacheUtil.TryGetFromCache($"{CacheIdUtils.UserContactDetails()}", out UserContactsModel cacheContacts);
            // Cached contact details are used only when the form's requester is the guest person;
            // for any other requester the cache is ignored.
            if (cacheContacts != null)
            {
                if (model.ViewModel.liHdTicketUserPersonId == tPerson.GetGuestPersonId())
                {
                    model.ViewModel.RequesterContacts.sPerson = cacheContacts.sPerson;
                    model.ViewModel.RequesterContacts.sPersonEmail = cacheContacts.sPersonEmail;
                    model.ViewModel.RequesterContacts.Email2 = cacheContacts.Email2;
                    model.ViewModel.RequesterContacts.sPersonPhone = cacheContacts.sPersonPhone;
                    model.ViewModel.RequesterContacts.Phone2 = cacheContacts.Phone2;
                    model.ViewModel.RequesterContacts.sPersonMobile = cacheContacts.sPersonMobile;
                    model.ViewModel.RequesterContacts.sPersonCompany = cacheContacts.sPersonCompany;
                    model.ViewModel.RequesterContacts.sPersonDepartment = cacheContacts.sPersonDepartment;
                    model.ViewModel.RequesterContacts.sPersonOffice = cacheContacts.sPersonOffice;
                    model.ViewModel.RequesterContacts.sPersonWorkPosition = cacheContacts.sPersonWorkPosition;
                    model.ViewModel.RequesterContacts.mPersonContact = cacheContacts.mPersonContact;
                }
            }

            ViewBag.canUseTemplates = true;

            if ((copyValues == null || copyValues == false) && !PersonRights.IsAnySectionSolverTeamMember(PersonPrincipal.CurrentPersonId)
                && !PersonRights.IsAnySectionRoleMember(PersonPrincipal.CurrentPersonId, PersonRights.SectionRoles.SECTION_ROLE_SOLVER_ONLYTEMPLATES))
            {
                // Requesters who are not solver-team members or template-only solvers may only
                // file for themselves. A null personId leaves the form's requester, the signed-in
                // person. Copying values from another request skips this check.
                if ((personId ?? model.ViewModel.liHdTicketUserPersonId) != PersonPrincipal.CurrentPersonId)
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessIsDenied);
                }
            }

            // A section with its own new-request URL replaces this form. The redirect carries the
            // section id, the current person id and the popup flag, except when values are being
            // copied.
            if (model.Section != null && !string.IsNullOrEmpty(model.Section.sHdSectionNewHdTicketUrl) && copyValues != true)
            {
                return Redirect(UrlHelper.Content(model.Section.sHdSectionNewHdTicketUrl, new { hdSectionId = model.Section.iHdSectionId, personCurrentId = PersonPrincipal.CurrentPersonId, popup = model.ViewModel.Popup }));
            }


            // The signature is taken for the model's section or, when there is none, for the
            // requester's last used service.
            model.ViewModel.UserSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(0, model.Section?.iHdSectionId ?? tPerson.GetLastUsedService(model.ViewModel.liHdTicketUserPersonId));
            // An empty signature leaves both fields as empty strings, so the view never receives
            // null.
            if (string.IsNullOrEmpty(model.ViewModel.UserSignature))
            {

                model.ViewModel.UserSignature = string.Empty;
                model.ViewModel.MessageForSolver = string.Empty;
            }
            else
            {
                // The solver message starts with a line break, then the signature with its in-text
                // images rewritten against the solver upload id.
                model.ViewModel.MessageForSolver = "<br />" + AttachmentHelper.InsertIntextImageTemporaryToHtml(model.ViewModel.UserSignature, model.ViewModel.Solver_UniqueUploadId);
            }
            if (!string.IsNullOrEmpty(model.ViewModel.UserSignature))
            {
                // The signature is appended to the description, with a "<br />" before it only
                // when the description is empty. For example, "" becomes "<br />"+signature, while
                // "Hi" becomes "Hi"+signature with no break.
                model.ViewModel.RequestDescription += (string.IsNullOrEmpty(model.ViewModel.RequestDescription)?"<br />":"") + model.ViewModel.UserSignature;
                var reqDesc = model.ViewModel.RequestDescription;
                tAct.GetAttachmentsNotImagesWithCID(model.ViewModel.RequestDescription, model.ViewModel.RequestDescription, new List<tDocument>(), out reqDesc);

                model.ViewModel.RequestDescription = reqDesc;
                model.ViewModel.RequestDescription =
                    AttachmentHelper.InsertIntextImageTemporaryToHtml(model.ViewModel.RequestDescription, model.ViewModel.UniqueUploadId);
            }

            // Section and SLA are chosen in this order: when copying, the arguments are used with
            // null read as 0; otherwise the section from the objects; otherwise, if no section is
            // set, the requester's last used service.
            if (copyValues == true)
            {
                model.SetRequesterId(personId ?? 0);
                model.SetSectionId(sectionId ?? 0);
                model.ViewModel.liHdTicketSlaId = slaId ?? 0;
            }
            else if (slaSectionData.hasSection && slaSectionData.section != null)
            {
                model.SetSectionId(slaSectionData.section.iHdSectionId);
                // The SLA from the objects is used only together with its section, and
                // TemplateSlaUsed records that it came from there.
                if (slaSectionData.hasSla && slaSectionData.sla is not null)
                {
                    model.ViewModel.liHdTicketSlaId = slaSectionData.sla.iSlaId;
                    model.ViewModel.TemplateSlaUsed = true;
                }
            }
            else if (model.ViewModel.liHdTicketHdSectionId == 0)
            {
                // SetSectionId is called even when the last used service is 0.
                int lastUsedServiceId = tPerson.GetLastUsedService(model.ViewModel.liHdTicketUserPersonId);
                model.SetSectionId(lastUsedServiceId);

                // For example, with last used service 5, the requester's default SLA for service 5
                // is applied, and if section 5 has no default template the form is put into its
                // New state.
                if (lastUsedServiceId > 0)
                {
                    var defaultSla = tSla.GetDefaultSla(model.ViewModel.liHdTicketUserPersonId, lastUsedServiceId, 0);
                    if (defaultSla != null)
                    {
                        model.ViewModel.liHdTicketSlaId = defaultSla.iSlaId;
                    }
                    //if no template exists - mark the view as New state
                    if (model.Section?.DefaultTicketTemplateId == null)
                    {
                        model.SetNewState();
                    }
                }
            }

            // Any path that still has SLA 0 gets the default for the current requester and
            // section; with no default it stays 0.
            if (model.ViewModel.liHdTicketSlaId == 0)
            {
                var defaultSla = tSla.GetDefaultSla(model.ViewModel.liHdTicketUserPersonId, model.ViewModel.liHdTicketHdSectionId, 0);
                model.ViewModel.liHdTicketSlaId = defaultSla == null ? 0 : defaultSla.iSlaId;
            }

            // Columns already set by the model are kept; otherwise the new-ticket columns of the
            // chosen section are loaded.
            model.ViewModel.Columns = model.ViewModel.Columns ?? tHdSection.NewTicketTypeColumns(model.ViewModel.liHdTicketHdSectionId);

            if ((model.Section?.DefaultTicketTemplateId!=null && ticketTemplateId==null))
            {
                var objectsAddedByDefault = !string.IsNullOrEmpty(model.ViewModel.Objects);
                model.FillWithDefaultTemplate(objectsAddedByDefault);

                model.ViewModel.IsTemplateUsed = true;
            }
            
            // Shared form data is prepared only after the requester, section, SLA and template are
            // settled, using the current person's locale.
            await PrepareFormDataAsync(model.ViewModel, PersonPrincipal.CurrentPerson.LocaleId());

            if (model.ViewModel.UnregisteredUser)
            {
                // The unregistered-user option is turned off when the guest person is not a
                // requester in any section.
                if (!tPerson.IsAnySectionRequester(tPerson.GetGuestPersonId()))
                {
                    model.ViewModel.UnregisteredUser = false;
                }
            }

            // A missing solver is stored as 0.
            if (model.ViewModel.SolverPersonId == null)
            {
                model.ViewModel.SolverPersonId = 0;
            }

            model.SetFormCaption(model.Section?.TicketTypeId);
            
            // Linked requests get the linked-ticket command set; all others get the new-ticket
            // set, both for the form's requester and section.
            ViewBag.Navigation = CommandsWrapper.SetCommands((linkedTicketId != null) ?
                    CommandsForPage.NewLinkedTicket : CommandsForPage.NewTicket, model.ViewModel.liHdTicketUserPersonId, model.ViewModel.liHdTicketHdSectionId);
            
            

            return View(model.ViewModel);
        }

        /// <summary>
        /// Rebuilds the form for the section posted in data, without saving anything, and returns
        /// HTML plus client values as JSON.
        /// </summary>
        [HttpPost]
        public async System.Threading.Tasks.Task<ActionResult> ChangeSection(RecordTicketViewModel data, int targetTicketTemplate, bool useTargetTicketTemplate)
        {
            // A fresh model is built for the posted requester and new section, and its values are
            // merged into data in one of three ways below.
            var model = new RecordTicketModel(data.liHdTicketUserPersonId, data.liHdTicketHdSectionId);

            model.ViewModel.UserSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(0, model.Section?.iHdSectionId ?? tPerson.GetLastUsedService(model.ViewModel.liHdTicketUserPersonId));

            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/move-to-another-service");
            // Copying the upload ids keeps the files already uploaded attached to this form.
            model.ViewModel.UniqueUploadId = data.UniqueUploadId;
            model.ViewModel.Solver_UniqueUploadId = data.Solver_UniqueUploadId;
            // The posted objects are filtered again through GetAccessibleObjectIds.
            model.ViewModel.Objects = ticketService.GetAccessibleObjectIds(data.Objects);

            // A positive targetTicketTemplate overrides the default template on this model's
            // Section only; 0 or below keeps the section's own default.
            if (targetTicketTemplate > 0 && model.Section != null)
            {
                model.Section.DefaultTicketTemplateId = targetTicketTemplate;
            }

            model.ViewModel.Columns = tHdSection.NewTicketTypeColumns(data.liHdTicketHdSectionId);

            //depends on client selecting - after changing service in dropdown client can decide, if he wants to
            //use default template of that service or not
            if (model.Section?.DefaultTicketTemplateId != null && useTargetTicketTemplate)
            {
                model.FillWithDefaultTemplate();

                data = model.ViewModel;
                data.IsTemplateUsed = true;
            }
            else if (!useTargetTicketTemplate)
            {
                //make copy of filled columns
                var operatorModelData = new RecordTicketModel(data);
                // A model built from the posted data reads the posted custom column values from
                // the request context and ModelState.
                operatorModelData.PrepareCustomColumns(this.HttpContext, this.ModelState);
                var newSectionColumns = model.ViewModel.Columns.Select(t => t.ColumnId).ToList();
                // Only values for columns the new section also has survive. For example, filled
                // old columns 3 and 4 with new section columns 4 and 9 keep only column 4.
                var columnWithValues = operatorModelData.CustomColumns.Values.Where(x => newSectionColumns.Contains(x.Column.iColumnId)).ToList();
                var sectionColumns = model.ViewModel.Columns.ToList();
                foreach (var item in columnWithValues)
                {
                    // A match exists because every item's column id was taken from these same
                    // columns.
                    var columnDetails = model.ViewModel.Columns.First(d => d.ColumnId == item.Column.iColumnId);
                    if (columnDetails != null)
                    {
                        sectionColumns.Remove(columnDetails);
                        columnDetails.ValueFromTemplate = item.Value;
                        sectionColumns.Add(columnDetails);
                    }
                }
                // data keeps every other posted field; only its columns are replaced.
                data.Columns = sectionColumns.OrderBy(x => x.Order);
            }
            else
            {
                // The client asked for the template, but the section has none, so the fresh model
                // is used and the signature is appended as in New.
                data = model.ViewModel;
                if (!string.IsNullOrEmpty(data.UserSignature))
                {
                    data.RequestDescription += (string.IsNullOrEmpty(data.RequestDescription) ? "<br />" : "") + data.UserSignature;
                    var reqDesc = data.RequestDescription;
                    tAct.GetAttachmentsNotImagesWithCID(data.RequestDescription, data.RequestDescription, new List<tDocument>(), out reqDesc);

                    data.RequestDescription = reqDesc;
                    data.RequestDescription =
                        AttachmentHelper.InsertIntextImageTemporaryToHtml(data.RequestDescription, data.UniqueUploadId);
                }
            }

            // Every branch takes the SLA of the new section's model.
            data.liHdTicketSlaId = model.ViewModel.liHdTicketSlaId;
            await PrepareFormDataAsync(data, PersonPrincipal.CurrentPerson.LocaleId());

            ModelState.Clear();//otherwise JS library uses values from it
            var contentStr = model.ViewModel.UserSignature;
            // The returned content is the signature with its images bound to the solver upload id,
            // without the leading break that New adds.
            contentStr = AttachmentHelper.InsertIntextImageTemporaryToHtml(contentStr, data.Solver_UniqueUploadId);
            return Json(new
            {
                html = RenderPartialView("~/Views/Ticket/_NewTicketFromCatalogColumns.cshtml", data, new ViewDataDictionary(ViewData)), 
                data.Javascript, data.SolverPersonId,
                isTemplateUsed = data.IsTemplateUsed,
                data.SolverGroupId, content = contentStr
            });
        }


        /// <summary>
        /// Forwards every posted field to the GET New in the same argument order, so both entries
        /// build the form alike.
        /// </summary>
        [HttpPost]
        [RequireMode("objects")]
        public async System.Threading.Tasks.Task<ActionResult> New(PostNewTicketViewModel model)
        {
            var res = await New(model.LinkedTicketId, model.RelCompositeId, model.CopyValues, model.PersonId,
                model.TicketTemplateId, model.Objects, model.SectionId, model.SlaId, model.PhoneNumber);
            // This sets the same help URL the GET action already set.
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/new-request");
            return res;
        }

    }
}
