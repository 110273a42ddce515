/*
 * Edit model for a print report template, together with the model that wraps the template
 * selection grid. Validate checks three things: that no other template has the name, that the
 * asset-label code settings are set, and that the attachments form an allowed set of files.
 * Execute writes the edited fields in one transaction, removes the attachments listed in
 * AttachmentsToDelete and saves files waiting in the temporary upload store. AttachmentsToDelete
 * is a comma-separated id string. getExistingNotRemovedAttachements subtracts it from the stored
 * documents, so validation and redisplay both see the attachments that will remain after saving.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.WebGrid;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using System.Data;
using System.Data.Common;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Mimerex.WebApp.Models.AM.Property;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mimerex.WebApp.Models.Admin;

namespace Mimerex.WebApp.Models
{
    public class PrintReportTemplateEditModel : PrintReportTemplate
    {
        /// <summary>
        /// Overridden only to add Required, making the name mandatory in model validation.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }
        public IEnumerable<tDocument> AttachmentList { get; set; }
        public AttachmentsModel Attachments { get; set; }
        public string AttachmentsToDelete { get; set; }
        /// <summary>
        /// True when the type id equals the AssetLabel template type; it drives which code fields
        /// Execute keeps.
        /// </summary>
        public bool IsAssetLabel => this.PrintReportTemplateTypeId == (byte)API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.AssetLabel;
        public IEnumerable<SelectListItem> BarcodeSourcePropKinds { get; set; }

        public PrintReportTemplateEditModel()
        {
        }

        public PrintReportTemplateEditModel(PrintReportTemplate prt) : base(prt)
        {
            AssetCodeTypeId = prt.AssetCodeTypeId;
            BarcodeSourcePropKindId = prt.BarcodeSourcePropKindId;
        }

        public static PrintReportTemplateEditModel GetById(int id)
        {
            var template = new PrintReportTemplateEditModel(PrintReportTemplate.GetById(id))
            {
                Attachments = new AttachmentsModel(),
                AttachmentList = tDocument.GetByTicketPrintReportTemplate(id),
            };
            return template;
        }

        /// <summary>
        /// Select is lazy, so each item's Selected flag is evaluated when the list is enumerated,
        /// against BarcodeSourcePropKindId at that moment.
        /// </summary>
        public void FillBarcodeKinds(IEnumerable<tblKindLoc> kinds)
        {
            BarcodeSourcePropKinds = kinds.Select(k => new SelectListItem
            {
                Value = k.intKindId.ToString(),
                Text = k.LocalizedName,
                Selected = BarcodeSourcePropKindId == k.intKindId
            });
        }

        /// <summary>
        /// Reloads the stored template by id and copies the edited values onto it. If no row is
        /// found, the update is skipped but attachment deletes and uploads still run.
        /// </summary>
        public void Execute()
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                var template = PrintReportTemplate.GetById(id);
                if (template != null)
                {
                    template.Name = Name;
                    template.Description = Description;
                    template.LastModified = DateTime.UtcNow;
                    template.LastModifiedByPersonId = PersonPrincipal.CurrentPersonId;
                    template.PrintReportTemplateTypeId = PrintReportTemplateTypeId;
                    // Stale settings are cleared when the type changes. A non-label template gets
                    // a null code type. The barcode source kind is kept only when the code type is
                    // Barcode; e.g. switching to another code type writes null for the kind.
                    template.AssetCodeTypeId = IsAssetLabel ? AssetCodeTypeId : null;
                    template.BarcodeSourcePropKindId = AssetCodeTypeId == (byte)API.AM.Model.Print.ObjectsPrintModel.AssetCodeType.Barcode ? BarcodeSourcePropKindId : null;
                    template.WidthMm = WidthMm;
                    template.HeightMm = HeightMm;
                    template.MarginTopMm = MarginTopMm;
                    template.MarginBottomMm = MarginBottomMm;
                    template.MarginLeftMm = MarginLeftMm;
                    template.MarginRightMm = MarginRightMm;
                    template.PageOrientation = PageOrientation;
                    template.ShowPageNumbers = ShowPageNumbers;
                    scope.Connection.Update(template, transaction: scope.Transaction);
                }

                if (AttachmentsToDelete != null)
                {
                    var templateDocuments = tDocument.GetByTicketPrintReportTemplate(id).ToList();
                    // Entries that are not integers are skipped, and ids that match no document of
                    // this template find nothing, so removal stays within the template. Example:
                    // "12,abc,7" tries 12 and 7 only.
                    foreach (var idStr in AttachmentsToDelete.Split(','))
                    {
                        var idInt = 0;
                        var success = Int32.TryParse(idStr, out idInt);
                        if (success)
                        {
                            var document = templateDocuments.FirstOrDefault(d => d.iDocumentId == idInt);
                            document?.Remove();
                        }
                    }
                }

                if (this.Attachments != null)
                {
                    // Uploaded files are keyed by the form's upload id; each is saved as an
                    // attachment of this print template id.
                    var docStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                    var files = docStore.GetFiles(this.Attachments.UniqueUploadId);
                    foreach (var guid in files.Keys)
                    {
                        files[guid].SaveAttachments(tAct.HtmlObjectType.PrintTemplate, id);
                    }
                }

                // Reached only when no earlier step threw, so the update, deletions and uploads
                // are committed together.
                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Reports problems as ModelState errors rather than throwing; the caller inspects
        /// ModelState afterwards.
        /// </summary>
        public void Validate(ModelStateDictionary modelState)
        {
            if (IsAnotherTemplateUsingMyName())
            {
                modelState.AddModelError(nameof(Name), Localization.TemplateNameAlreadyUsed);
            }
            if (PrintReportTemplateTypeId == (byte)API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.AssetLabel)
            {
                if (AssetCodeTypeId == null)
                    modelState.AddModelError(nameof(AssetCodeTypeId), Localization.AssetCodeTypeMissing);
                else if (AssetCodeTypeId == (byte)API.AM.Model.Print.ObjectsPrintModel.AssetCodeType.Barcode && BarcodeSourcePropKindId == null)
                    modelState.AddModelError(nameof(BarcodeSourcePropKindId), Localization.BarcodeSourcePropKindMissing);
            }
            // CountRequiredFiles sorts each file name into one of three counters through ref. The
            // counts cover pending uploads plus stored documents not marked for deletion.
            var countOfHtmlFiles = 0;
            var countOfTextFiles = 0;
            var countOfOtherFiles = 0;
            var docStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            var files = docStore.GetFiles(this.Attachments.UniqueUploadId);
            foreach (var guid in files.Keys)
            {
                PrintReportTemplate.CountRequiredFiles(files[guid].sDocument, ref countOfHtmlFiles, ref countOfTextFiles, ref countOfOtherFiles);
            }
            foreach (var doc in getExistingNotRemovedAttachements())
            {
                PrintReportTemplate.CountRequiredFiles(doc.sDocument, ref countOfHtmlFiles, ref countOfTextFiles, ref countOfOtherFiles);
            }
            // Two sets pass: exactly one HTML, one text and one other file; or a single text file
            // with no HTML and no other file. Example: counts 1,1,0 fail both tests and add the
            // error, as do 2,1,1.
            if (countOfHtmlFiles != 1 || countOfTextFiles != 1 || countOfOtherFiles != 1)
            {
                if (countOfHtmlFiles != 0 || countOfTextFiles != 1 || countOfOtherFiles != 0)
                {
                    modelState.AddModelError(nameof(Attachments), Localization.UploadAllRequiredFiles);
                }
            }
        }

        public void ReloadAttachmentsList()
        {
            AttachmentList = getExistingNotRemovedAttachements();
        }

        /// <summary>
        /// Ids are compared in string form, so "7" in AttachmentsToDelete excludes the document
        /// whose id is 7. The filter is lazy and evaluated when enumerated.
        /// </summary>
        private IEnumerable<tDocument> getExistingNotRemovedAttachements()
        {
            var documents = tDocument.GetByTicketPrintReportTemplate(id);
            if (!string.IsNullOrEmpty(AttachmentsToDelete))
            {
                var deletedIds = AttachmentsToDelete.Split(',');
                documents = documents.Where(d => !deletedIds.Contains(d.iDocumentId.ToString()));
            }
            return documents;
        }
    }

    public class PrintReportTemplatesSelectModel
    {
        public PrintReportTemplatesGrid Grid { get; set; }

        public PrintReportTemplatesSelectModel()
        {
            // Grid that keeps its state under the given key and uses the AM profile type.
            Grid = new PrintReportTemplatesGrid("Console\\CPrintReportTemplatesDlg.State", GridProfileType.AM, true);
        }
    }
}
