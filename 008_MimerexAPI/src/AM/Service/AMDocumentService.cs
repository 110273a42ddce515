/*
 * Creates and updates asset-management document records and links attachments, objects and
 * licenses to them, handing all storage to repositories. CreateOrUpdate is the entry point and
 * picks one of three paths. With several ids it only moves the documents to another folder. With
 * one id it loads and updates that record. With no id it builds a new record and inserts it,
 * together with its attachment, object and license links, inside one transaction. The current
 * person's id is stamped on new records, set as context info before license links, and used to
 * choose the folders returned for that person.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System.Collections.Generic;
using System.Linq;
using TransferConfirmType = Mimerex.API.AM.Model.TransferConfirmType;

namespace Mimerex.API.AM.Service
{
    class AMDocumentService : ServiceBase, IAMDocumentService
    {
        private readonly IDbContext dbContext;
        private readonly IAMDocumentRepository amDocumentRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IObjectPropertyRepository objectPropertyRepository;
        private readonly ILicenseRepository licenseRepository;
        private readonly IDocumentRepository documentRepository;
        private readonly IPersonRightsService personRightsService;

        public AMDocumentService(IDbContext dbContext,
            IAMDocumentRepository amDocumentRepository,
            ICurrentPersonService currentPersonService,
            IObjectPropertyRepository objectPropertyRepository,
            ILicenseRepository licenseRepository,
            IDocumentRepository documentRepository,
            IPersonRightsService personRightsService)
        {
            Log.Trace("AMDocumentService created.");
            this.dbContext = dbContext;
            this.amDocumentRepository = amDocumentRepository;
            this.currentPersonService = currentPersonService;
            this.objectPropertyRepository = objectPropertyRepository;
            this.licenseRepository = licenseRepository;
            this.documentRepository = documentRepository;
            this.personRightsService = personRightsService;
        }

        public int CreateOrUpdate(AMDocumentsModel model)
        {
            Log.Trace("{ModelIsNull} {IdsCount} {Type} {Name} {IsIdNumberGenerated} {ObjectsCount} {LicensesCount}",
                model == null, model?.Ids?.ToIntList(',')?.Count(), model?.Type, model?.Name, model?.IsIdNumberGenerated, model?.Objects?.Count(), model?.Licenses?.Count());

            // Ids arrives as a delimited string, and the number of parsed ids decides the path:
            // more than one, exactly one, or none.
            var ids = model.Ids.ToIntList();

            //Only update doc folder in multiple doc selection
            if (ids.Count() > 1)
            {
                // With several documents selected only the folder changes, every other model field
                // is ignored, and 0 is returned instead of a document id.
                this.amDocumentRepository.BulkDocumentFolderChange(ids, model.DocumentFolder);
                return 0;
            }

            // One id means the stored record is loaded and updated; no id starts a new tblDocument
            // for insertion.
            var doc = ids.Any()
                ? this.amDocumentRepository.GetById(ids.First())
                : new tblDocument();

            //Both
            doc.Name = model.Name.StripNonPrintableCharacters();
            doc.IdNumber = model.IdNumber;
            doc.txtIdNumber2 = model.ExternalIdNumber;
            doc.txtMemo = model.Notes;
            doc.IssuedDate = model.Issued;
            doc.DocumentFolderId = model.DocumentFolder;
            // Vendor is kept only for invoices or delivery notes; for any other model the reseller
            // company is set to null, and on update this clears a stored value.
            doc.lintResellerCompanyId = model.IsInvoiceOrDeliveryNote
                ? model.Vendor
                : null;

            //Update
            if (ids.Any())
            {
                // On update the transfer confirmation type changes only for software licenses
                // marked as signed on paper; otherwise the stored value stays as it was.
                if (model.Type == (int)DocumentKind.SoftwareLicense && model.SignedOnPaper)
                {
                    doc.TransferConfirmTypeId = (int)TransferConfirmType.SignedOnPaper;
                }

                // The update path leaves kind, creation data, attachments, objects and licenses
                // untouched and returns the existing id.
                this.amDocumentRepository.Update(doc);
                return doc.id;
            }

            //Insert
            if (model.IsIdNumberGenerated)
            {
                // A generated number overwrites the IdNumber copied from the model above; the
                // sequence is requested with the document kind plus one.
                doc.IdNumber = this.objectPropertyRepository.GetNextSeqValue(model.Type+1);
            }
            doc.lintDocumentKindId = model.Type;
            doc.CreatedDate = System.DateTime.UtcNow;
            doc.liCreatedPersonId = this.currentPersonService.Get().iPersonId;
            // New documents always start as signed on paper, whatever the model's SignedOnPaper
            // flag says.
            doc.TransferConfirmTypeId = (int)TransferConfirmType.SignedOnPaper;

            using (var scope = this.dbContext.GetScope())
            {
                // The insert and all link steps share this transaction, so if any step throws,
                // CommitTransaction is never reached.
                scope.BeginTransaction();

                var newDocId = this.amDocumentRepository.Insert(doc);

                this.AddFilesToDocument(newDocId, model.AttachmentsList);

                if (model.Objects != null && model.Objects.Any())
                {
                    this.amDocumentRepository.LinkObjects(newDocId, model.Objects);
                }

                // The Any check keeps LinkLicenses from throwing on an empty list, so a null or
                // empty license list just skips license linking.
                if (model.Licenses != null && model.Licenses.Any())
                {
                    this.LinkLicenses(newDocId, model.Licenses);
                }

                scope.CommitTransaction();
                return newDocId;
            }
        }

        public void AddFilesToDocument(int id, IEnumerable<IAttachment> files)
        {
            Log.Trace("{Id} {FilesCount}", id, files?.Count());
            var attachmentIds = new List<int>();

            // Each file is stored as its own record first, and the collected ids are then linked
            // to the document in one call.
            foreach (var file in files)
            {
                attachmentIds.Add(this.documentRepository.Insert(file));
            }

            this.amDocumentRepository.LinkAttachments(id, attachmentIds);
        }

        public void LinkLicenses(int id, IEnumerable<int> licenseIds)
        {
            Log.Trace("{Id} {LicenseIdsCount}", id, licenseIds?.Count());
            // An id of 0 has no saved document behind it, so linking is refused, as it is for an
            // empty id list.
            if (id == 0 || !licenseIds.Any())
            {
                throw new InvalidPropertyException("Relation cannot be created.");
            }

            using (var scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                //Get current person id to set context info
                var personId = this.currentPersonService.Get().iPersonId;

                // The current person id is set as context info in the same scope before the link
                // call runs.
                this.licenseRepository.SetContextInfo(personId);
                this.amDocumentRepository.LinkLicenses(id, licenseIds);

                scope.CommitTransaction();
            }
        }

        public void LinkObjects(int id, IEnumerable<int> objectIds)
        {
            Log.Trace("{Id} {ObjectIdsCount}", id, objectIds?.Count());
            this.amDocumentRepository.LinkObjects(id, objectIds);
        }

        public IEnumerable<DocumentFolder> GetDocumentFoldersForCurrentPerson()
        {
            Log.Trace("");
            int? personId = null;
            // personId stays null unless the current person holds the global asset administrators
            // role; in that case that person's id is passed to the folder query.
            if (personRightsService.HaveGlobalRole(currentPersonService.Get().iPersonId, RoleBehavior.BehaviorId.AssetAdministrators))
                personId = currentPersonService.Get().iPersonId;
            return this.amDocumentRepository.GetDocumentFolders(personId);
        }
    }
}
