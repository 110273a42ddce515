/*
 * Prepares, renders and stores printable transfer documents for asset objects. GetObjectPrintModel
 * fills the print dialog from per-person profile values, template lists, activation flags and data
 * about the selected objects. The Save methods write the same profile values back for the next
 * call. CreateTansferDocument turns the submitted HTML into a PDF and stores it with its metadata
 * and linked objects in one transaction. SignPdf can later append a signature block to the stored
 * HTML and replace the PDF bytes.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Models.AM.Objects;
using ObjectsPrintModel = Mimerex.WebApp.Models.AM.Objects.ObjectsPrintModel;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Mimerex.WebApp.Service.AM
{
    public class ObjectPrintService : IObjectPrintService
    {
        private readonly IDocumentRepository documentRepository;
        private readonly API.AM.Repository.Interfaces.IObjectPropertyRepository propertyRepository;
        private readonly IObjectPrintRepository objectPrintRepository;
        private readonly IAMDocumentRepository amDocumentRepository;
        /// <summary>
        /// A public field that builds its own repository instance; SignPdf reads through this one
        /// rather than through the injected amDocumentRepository.
        /// </summary>
        public IAMDocumentRepository documentAmRepository = new AMDocumentRepository();
        private readonly IObjectService objectService;
        private readonly IPrintReportTemplatesService printReportTemplatesService;

        public IDocumentService documentService = new DocumentService();

        /// <summary>
        /// Per-person profile value names: GetObjectPrintModel reads these to preselect the last
        /// used choice, and the Save methods below write them.
        /// </summary>
        private const string ProfileLastSelectedPrintTemplate = @"Software\ALC\MIMEREX Asset Management\Console\LastPrintReportTemplate";
        private const string ProfileLastSelectedAssetLabelTemplate = @"Software\ALC\MIMEREX Asset Management\Console\LastAssetLabelTemplate";
        private const string ProfileLastSelectedDocumentFolderId = @"Software\ALC\MIMEREX Asset Management\PP\LastUsingDocumentFolder";

        public ObjectPrintService(IDocumentRepository documentRepository,
            API.AM.Repository.Interfaces.IObjectPropertyRepository propertyRepository,
            IObjectPrintRepository objectPrintRepository,
            IAMDocumentRepository amDocumentRepository,
            IObjectService objectService,
            IPrintReportTemplatesService printReportTemplatesService)
        {
            this.documentRepository = documentRepository;
            this.propertyRepository = propertyRepository;
            this.objectPrintRepository = objectPrintRepository;
            this.amDocumentRepository = amDocumentRepository;
            this.objectService = objectService;
            this.printReportTemplatesService = printReportTemplatesService;
        }

        /// <summary>
        /// Builds a bordered HTML block naming the current person, their email (falling back to the
        /// second address), their organization name, the current local time and the directory
        /// object and tenant ids. The account, object id and tenant lines are left out when their
        /// value is null or empty.
        /// </summary>
        private string GetSignatureHtml()
        {
            var person = PersonPrincipal.CurrentPerson;
            var tenantId = AzureADHelper.GetTenantId();
            tAccount account = null;

            if (person.liAccountId.HasValue)
            {
                account = API.SD.Organization.GetById(person.liAccountId.Value);
            }

            // Labels are rendered in the default database language rather than the user's, so
            // every signature on a stored form reads the same; the using scope restores the thread
            // language after the return value is built.
            var databaseCulture = new CultureInfo(tLocale.GetDefaultDbLocaleId());
            using (LanguageUtil.ChangeThreadLanguageTemporarily(databaseCulture))
            {
                return $@"
                <div style = 'page-break-inside: avoid; border: 1px solid black; max-width: 350px; margin-top: 10px;' >
                    <div style = 'text-align: start; margin: 20px;'>
                        <p><strong>{Localization.DigitallySigned}</strong></p>
                        <div>
                            <div> {person.sPerson}</div >
                            <div> {person.sPersonEmail ?? person.Email2}</div >
                            {(string.IsNullOrEmpty(account?.sAccount) ? "" : "<div>" + account?.sAccount + "</div >")}
                            <div> {DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss ""GMT""zzz")}</div>
                            <div style = 'margin-top: 5px;'>
                                {(string.IsNullOrEmpty(person.AzureAdObjectId) ? "" : $"<div> {Localization.EntraObjectId}: {person.AzureAdObjectId}</div>")}
                                {(string.IsNullOrEmpty(tenantId) ? "" : $"<div>  {Localization.EntraTenantId}: {tenantId}</div>")}
                            </div>
                        </div>
                    </div>
                </div>";
            }
        }

        /// <summary>
        /// docId is the asset-management document id, not the file row id. Any exception, including
        /// the ArgumentException below and a null document from the lookup, is caught and reported
        /// as false.
        /// </summary>
        public bool SignPdf(int docId)
        {
            try
            {
                // When several file rows reference the same document id, only the first is signed.
                var document = documentRepository.GetByAMDocumentId(docId).FirstOrDefault();
                if (document == null || !document.AMDocumentId.HasValue)
                {
                    throw new ArgumentException($"Document with ID {docId} does not exist, or is not valid", nameof(docId));
                }

                var amDocument = documentAmRepository.GetById(document.AMDocumentId.Value);

                // Only electronic final forms keep their HTML (see CreateTansferDocument), so
                // other documents report success without any change.
                if (string.IsNullOrEmpty(amDocument.HtmlText))
                {
                    return true;
                }

                // HtmlText is not updated, so each call rebuilds the PDF from the unsigned HTML
                // and the result carries exactly one signature block.
                var htmlContent = amDocument.HtmlText + GetSignatureHtml();

                var generatedPdf = ObjectPrint.GeneratePdf(htmlContent, null);

                document.oDocument = generatedPdf;

                documentRepository.Update(document);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns defaultValue unless a new document is wanted and sequenceId is positive; for
        /// example (true, 0, "A-1") yields "A-1" without touching any sequence.
        /// </summary>
        public string GetNextSequenceValue(bool generateNewDocument, int sequenceId, string defaultValue = null)
        {
            if (!generateNewDocument)
            {
                return defaultValue;
            }

            if (sequenceId <= 0)
            {
                return defaultValue;
            }

            var nextSequenceValue = API.AM.ObjectPrint.GetNewDocumentNumber(sequenceId);

            return nextSequenceValue;
        }

        /// <summary>
        /// Keeps the stored type when it is PdfOnly, or when it is above PdfOnly and electronic
        /// handover forms are activated. Otherwise it falls back to ElectronicFormFinal if
        /// activated, else PdfOnly. So with forms not activated the result is always PdfOnly,
        /// whatever was stored.
        /// </summary>
        public API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType GetLastUsedConfirmType(int personId)
        {
            if (personId <= 0)
                throw new ArgumentOutOfRangeException("Parameter personId must be greater than 0");

            var lastUsedType = objectPrintRepository.GetLastUsedConfirmType(personId);

            if (((API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType)lastUsedType > API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.PdfOnly && Infrastructure.ActivationHelper.IsElectronicHandoverFormsActivated)
                || (API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType)lastUsedType == API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.PdfOnly)
            {
                return (API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType)lastUsedType;
            }

            return Infrastructure.ActivationHelper.IsElectronicHandoverFormsActivated
                    ? API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.ElectronicFormFinal
                    : API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.PdfOnly;

        }

        /// <summary>
        /// The PDF is rendered before the transaction opens, so a rendering failure writes nothing.
        /// Inside the scope the metadata row is inserted first because the file row and the object
        /// links need its id. That id is also left on pdfModel.GeneratedDocumentId for the caller.
        /// </summary>
        public void CreateTansferDocument(GeneratePdfModel pdfModel)
        {
            var pdfGenerated = ObjectPrint.GeneratePdf(pdfModel.Html, pdfModel.PageSettings);

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                // Zero source or destination ids are stored as null, and the localized title is
                // used only when there is no document number. The HTML is kept only for
                // ElectronicFormFinal, which is what SignPdf later relies on.
                var document = new API.Common.Model.Database.tblDocument()
                {
                    Name = string.IsNullOrEmpty(pdfModel.DocumentNumber) ? Localization.TransferProtocol : null,
                    IdNumber = pdfModel.DocumentNumber,
                    lintDocumentKindId = 2,
                    txtMemo = pdfModel.Text,
                    IssuedDate = pdfModel.IssuedDate,
                    CreatedDate = DateTime.UtcNow,
                    lintSrcNodeId = pdfModel.SourceObjectId != 0 ? pdfModel.SourceObjectId : null,
                    lintDestNodeId = pdfModel.DestinationObjectId != 0 ? pdfModel.DestinationObjectId : null,
                    liCreatedPersonId = pdfModel.CreatorId,
                    TransferConfirmTypeId = pdfModel.TransferConfirmType,
                    DocumentFolderId = pdfModel.DocumentFolderId,
                    SummaryProtocol = pdfModel.PrintTemplateType == API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.SummaryProtocol,
                    HtmlText = pdfModel.TransferConfirmType == (int)API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.ElectronicFormFinal ? pdfModel.Html : null,
                    SignDate = DateTime.UtcNow,
                    SignedBy = pdfModel.RecipientUserName,
                    SignPersonId = PersonPrincipal.CurrentPersonId
                };

                pdfModel.GeneratedDocumentId = amDocumentRepository.Insert(document);

                // The file name comes from the document number, so an empty number gives just
                // ".pdf".
                var generatedDocument = new API.Common.Model.Database.tDocument
                {
                    sDocument = $@"{pdfModel.DocumentNumber}.pdf",
                    oDocument = pdfGenerated,
                    sDocumentContentType = @"application/pdf",
                };

                generatedDocument.AMDocumentId = pdfModel.GeneratedDocumentId;

                documentRepository.Insert(generatedDocument);

                var objectIds = new List<int>();

                if (pdfModel.ObjectIds != null)
                {
                    // ObjectIds is a comma-separated list; an empty string or an empty entry such
                    // as "1,,2" makes int.Parse throw before the commit is reached.
                    objectIds = pdfModel.ObjectIds.Split(',').Select(int.Parse).ToList();
                }

                // Source and destination objects are linked too, without duplicates; for example
                // ObjectIds "5,8" with source 8 and destination 9 links 5, 8 and 9.
                if (document.lintSrcNodeId.GetValueOrDefault() > 0
                    && !objectIds.Contains(document.lintSrcNodeId.GetValueOrDefault()))
                    objectIds.Add(document.lintSrcNodeId.GetValueOrDefault());

                if (document.lintDestNodeId.GetValueOrDefault() > 0
                    && !objectIds.Contains(document.lintDestNodeId.GetValueOrDefault()))
                    objectIds.Add(document.lintDestNodeId.GetValueOrDefault());

                AMDocument.LinkObjects(pdfModel.GeneratedDocumentId, objectIds);

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Several steps read intNodeIds.First(), so nodeIds must name at least one object. The
        /// transfer date and the handing-over, recipient and original people and organizations all
        /// come from the first object only.
        /// </summary>
        public ObjectsPrintModel GetObjectPrintModel(string nodeIds, bool isPopup)
        {
            var model = new ObjectsPrintModel();

            model.PrintTemplateId = ProfileValue.Get(PersonPrincipal.CurrentPersonId, ProfileLastSelectedPrintTemplate)?.IntValue ?? 0;
            model.AssetLabelTemplateId = ProfileValue.Get(PersonPrincipal.CurrentPersonId, ProfileLastSelectedAssetLabelTemplate)?.IntValue ?? 0;
            model.NodeIds = nodeIds;

            var intNodeIds = model.NodeIds.ToIntList();

            var nodes = objectService.GetByIds(intNodeIds);

            // The object name and the class check are filled only for a single selected object.
            if (intNodeIds.Count() == 1)
            {
                var node = nodes.First();
                model.FirstObjectName = node.txtName;
                model.IsFirstObjectUser = node.lintClassId == 7;
            }

            model.IsOver500Objects = printReportTemplatesService.GetTotalInvolvingObjectsCount(nodeIds) > 500;
            model.IsPopup = isPopup;
            model.PrintOption = PrintOption.ReportTemplate;
            model.PrintTemplates = printReportTemplatesService.GetPrintReportTemplateList();
            // Templates of type SituationPlan feed only the asset label list and every other type
            // feeds the report list. Both lists are sorted by name, with the profile's last choice
            // marked as selected.
            model.PrintTemplatesList = model.PrintTemplates.Where(s => s.Type != API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.SituationPlan)
                .Select(s => new SelectListItem { Value = s.Id.ToString(), Text = s.Name, Selected = s.Id == model.PrintTemplateId }).OrderBy(s => s.Text);
            model.AssetLabelTemplatesList = model.PrintTemplates.Where(s => s.Type == API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.SituationPlan)
                .Select(s => new SelectListItem { Value = s.Id.ToString(), Text = s.Name, Selected = s.Id == model.AssetLabelTemplateId }).OrderBy(s => s.Text);

            model.GenerateNewDocument = DbProperty.Transfer_Generate_New_Doc;
            model.DocumentFolderId = ProfileValue.Get(PersonPrincipal.CurrentPersonId, ProfileLastSelectedDocumentFolderId)?.IntValue ?? 0;
            model.DocumentFolderList = printReportTemplatesService.GetDocumentFolderListForPerson(PersonPrincipal.CurrentPersonId, DocumentsViewModel.DocumentFolders.Objects)
                .Select(s => new SelectListItem { Value = s.id.ToString(), Text = s.Name, Selected = s.id == model.DocumentFolderId });
            // The folder picker is shown only when there is a choice of two or more folders; one
            // folder still counts as having rights.
            model.IsDocumentFolderListVisible = model.DocumentFolderList.Count() > 1;
            model.HaveUserRightsForAnyDocumentFolder = model.DocumentFolderList.Count() > 0;
            model.EnabledSequenceInfoList = printReportTemplatesService.GetEnabledSequenceInfoList();

            // PdfOnly is always offered. Activated electronic forms add final and draft; without
            // them, autopilot or inventory audits add draft only.
            var transferConfirmTypes = $"{(int)API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.PdfOnly}";

            if (Infrastructure.ActivationHelper.IsElectronicHandoverFormsActivated)
            {
                transferConfirmTypes = $"{(int)API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.PdfOnly}, {(int)API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.ElectronicFormFinal}, {(int)API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.ElectronicFormDraft}";
            }
            else
            {
                if (Infrastructure.ActivationHelper.IsAMAutopilotActivated || Infrastructure.ActivationHelper.IsInventoryAuditsActivated)
                {
                    transferConfirmTypes = $"{(int)API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.PdfOnly}, {(int)API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.ElectronicFormDraft}";
                }
            }

            // Without electronic forms this is PdfOnly, which the list above always contains, so
            // the preselection always matches an item.
            model.TransferConfirmTypeId = (int)GetLastUsedConfirmType(PersonPrincipal.CurrentPersonId);
            
            model.TransferConfirmTypeList = printReportTemplatesService.GetTransferConfirmTypeList(transferConfirmTypes)
                .Select(s => new SelectListItem { Value = s.id.ToString(), Text = s.Name, Selected = s.id == model.TransferConfirmTypeId });

            var lastMovedDateTime = objectService.GetLastMovedDateTime(intNodeIds.First());
            // An object with no recorded move uses the current UTC time, and NoTimezoneConversion
            // keeps the value as given.
            model.TransferDate = new CustomDateTimeModel(lastMovedDateTime == null ? (DateTime?)DateTime.UtcNow : lastMovedDateTime, false, true) { NoTimezoneConversion = true };
            model.IssueDate = new CustomDateTimeModel(DateTime.UtcNow.Date, false, true) { NoTimezoneConversion = true };

            // A UserNodeId of 0 means the person has no object of their own and is passed as null.
            int? personCreatedObject = PersonPrincipal.Current.UserNodeId != 0 ? PersonPrincipal.Current.UserNodeId : null;

            model.HandingOverUser = printReportTemplatesService.GetHandingOverPerson(PersonPrincipal.CurrentPersonId, personCreatedObject, intNodeIds.First());
            model.RecipientUser = printReportTemplatesService.GetRecipientPerson(PersonPrincipal.CurrentPersonId, personCreatedObject, intNodeIds.First());
            model.OriginalUser = printReportTemplatesService.GetOriginalPerson(intNodeIds.First());

            model.HandingOverOrganization = printReportTemplatesService.GetHandingOverOrganization(intNodeIds.First());
            model.RecipientOrganization = printReportTemplatesService.GetRecipientOrganization(intNodeIds.First());
            // ExistingAssetLabel is true only when every object already has label HTML.
            // Overwriting is offered only for a mix; for example with 3 objects of which 2 have
            // labels, ExistingAssetLabel is false, GeneratedLabels holds 2 and
            // OverwriteLabelsOption is true.
            model.ExistingAssetLabel = !nodes.Where(n => n.AssetLabelHtml == null).Any();
            model.GeneratedLabels = nodes.Where(n => n.AssetLabelHtml != null).Select(n => new AssetLabel { NodeId = n.intNodeId, Html = n.AssetLabelHtml });
            model.OverwriteLabelsOption = model.GeneratedLabels.Any() && !model.ExistingAssetLabel;
            model.OverwriteLabels = true;

            return model;
        }

        /// <summary>
        /// The assetLabel flag picks which profile value gets the selected template id;
        /// SelectedPrintReportTemplate must not be null, as its Id is read directly.
        /// </summary>
        public void SaveLastSelectedTemplateIdToProfile(ObjectsPrintModel model, bool assetLabel = false)
        {
            var profileValueName = assetLabel ? ProfileLastSelectedAssetLabelTemplate : ProfileLastSelectedPrintTemplate;
            ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId, profileValueName, intValue: model.SelectedPrintReportTemplate.Id);
        }

        public void SaveLastSelectedDocumentFolderId(ObjectsPrintModel model)
        {
            // Stores the folder id as given, including 0, which GetObjectPrintModel reads back as
            // the preselected folder.
            ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId, ProfileLastSelectedDocumentFolderId, intValue: model.DocumentFolderId);
        }

        /// <summary>
        /// Returns null for a missing or non-positive kind id and also when the lookup throws. The
        /// name is looked up in the default database locale, not the user's.
        /// </summary>
        public string GetPropertyLocalizedName(int? kindId)
        {
            if (!kindId.HasValue || kindId.Value <= 0) return null;
            var databaseLocaleId = tLocale.GetDefaultDbLocaleId();
            try
            {
                var name = propertyRepository.GetLocalizedName(kindId.Value, databaseLocaleId);
                return name;
            }
            catch
            {
                return null;
            }
        }
    }
}
