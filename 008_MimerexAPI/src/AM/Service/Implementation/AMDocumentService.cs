/*
 * Persists asset-management documents. CreateOrUpdate reads a comma-separated id list and takes
 * one of three paths: it moves several documents to one folder, updates one existing document, or
 * inserts a new document and then attaches files, objects and licenses to it. The insert path
 * opens a database scope and transaction, and AddFilesToDocument and LinkLicenses run inside it
 * before CommitTransaction. Besides the injected repositories the class keeps no state. The
 * current person supplies the creator id, the context info set before license linking, and the
 * rights check for listing folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using AssetSettings = Mimerex.API.AM.Model.AssetSettings;

namespace Mimerex.API.AM.Service.Implementation
{
    #region interface
    internal interface IAMDocumentService
    {
        int CreateOrUpdate(AMDocumentsModel model);
        void AddFilesToDocument(int id, IEnumerable<IAttachment> files);
        void LinkLicenses(int id, IEnumerable<int> licenseIds);
        void LinkObjects(int id, IEnumerable<int> objectIds);
        IEnumerable<DocumentFolder> GetDocumentFoldersForCurrentPerson();
    }
    #endregion

    #region implementation

    internal class AMDocumentService : ServiceBase, IAMDocumentService
    {
        private readonly IDbContext dbContext;
        private readonly IAMDocumentRepository amDocumentRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IObjectPropertyRepository objectPropertyRepository;
        private readonly ILicenseRepository licenseRepository;
        private readonly IDocumentRepository documentRepository;
        private readonly IPersonRightsService personRightsService;

        public AMDocumentService(
            IDbContext dbContext,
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
            Log.Trace(
                "{ModelIsNull} {IdsCount} {Type} {Name} {IsIdNumberGenerated} {ObjectsCount} {LicensesCount}",
                model == null,
                model?.Ids?.ToIntList(',')?.Count,
                model?.Type,
                model?.Name,
                model?.IsIdNumberGenerated,
                model?.Objects?.Count(),
                model?.Licenses?.Count()
            );

            // Ids picks the path: "3,5" gives two ids and a bulk folder change, "7" gives one id
            // and an update, and an empty list gives a new document.
            var ids = model.Ids.ToIntList(',');

            // hromadná editace
            if (ids.Count() > 1)
            {
                // Only DocumentFolder is applied to the selected documents; the other model fields
                // are ignored, and 0 is returned instead of an id.
                amDocumentRepository.BulkDocumentFolderChange(ids, model.DocumentFolder);
                return 0;
            }
            else
            {
                // update
                tblDocument document = ids.Any() ? amDocumentRepository.GetById(ids.First()) : new tblDocument();

                document.Name = model.Name.StripNonPrintableCharacters();
                document.IdNumber = model.IdNumber;
                document.txtIdNumber2 = model.ExternalIdNumber;
                document.txtMemo = model.Notes;
                document.IssuedDate = model.Issued;
                document.DocumentFolderId = model.DocumentFolder;
                // The reseller company is cleared when IsInvoiceOrDeliveryNote is false and set to
                // Vendor otherwise.
                document.lintResellerCompanyId = model.IsInvoiceOrDeliveryNote == false ? null : model.Vendor;

                if (ids.Any())
                {
                    // On update the transfer confirm type is changed only for Type 2 signed on
                    // paper; in every other case the stored value is kept.
                    if (model.Type == 2 && model.SignedOnPaper)
                    {
                        document.TransferConfirmTypeId = 1;
                    }

                    amDocumentRepository.Update(document);
                    return document.id; // result
                }

                // new
                if (model.IsIdNumberGenerated)
                {
                    // The generated number comes from the sequence selected by Type + 1 and
                    // overwrites the IdNumber copied from the model above.
                    document.IdNumber = objectPropertyRepository.GetNextSeqValue(model.Type + 1);
                }

                document.lintDocumentKindId = model.Type;
                document.CreatedDate = DateTime.UtcNow;
                document.liCreatedPersonId = currentPersonService.Get().iPersonId;
                // On insert the transfer confirm type is set to 1 whatever SignedOnPaper holds.
                document.TransferConfirmTypeId = 1;

                using var conn = dbContext.GetScope();
                // The insert and all the linking below share this transaction; if any step throws,
                // CommitTransaction is not reached.
                conn.BeginTransaction();
                int documentId = amDocumentRepository.Insert(document);

                AddFilesToDocument(documentId, model.AttachmentsList);

                if (model.Objects != null && model.Objects.Any())
                {
                    // Objects are linked straight through the repository, while licenses go
                    // through LinkLicenses with its argument checks.
                    amDocumentRepository.LinkObjects(documentId, model.Objects);
                }

                if (model.Licenses != null && model.Licenses.Any())
                {
                    LinkLicenses(documentId, model.Licenses);
                }

                conn.CommitTransaction();

                return documentId; // result
            }
        }

        /// <summary>
        /// Inserts each attachment as its own record and collects the new ids, then links them all
        /// to the document in one repository call; an empty sequence passes an empty id list.
        /// </summary>
        public void AddFilesToDocument(int id, IEnumerable<IAttachment> files)
        {
            Log.Trace(
                "{Id} {FilesCount}",
                id,
                files?.Count()
            );

            var attachmentIds = new List<int>();
            foreach (IAttachment attachment in files)
            {
                attachmentIds.Add(documentRepository.Insert(attachment));
            }

            amDocumentRepository.LinkAttachments(id, attachmentIds);
        }

        public void LinkLicenses(int id, IEnumerable<int> licenseIds)
        {
            Log.Trace(
                "{Id} {LicenseIdsCount}",
                id,
                licenseIds?.Count()
            );

            // Rejects id 0 and an empty license list by throwing InvalidPropertyException before
            // any database work.
            if (id == 0 || !licenseIds.Any())
            {
                throw new InvalidPropertyException("Relation cannot be created.");
            }

            using var conn = dbContext.GetScope();

            conn.BeginTransaction();

            // The current person's id is handed to the license repository's context before
            // linking, inside the same transaction.
            licenseRepository.SetContextInfo(currentPersonService.Get().iPersonId);
            amDocumentRepository.LinkLicenses(id, licenseIds);

            conn.CommitTransaction();
        }

        public void LinkObjects(int id, IEnumerable<int> objectIds)
        {
            Log.Trace(
                "{Id} {ObjectIdsCount}",
                id,
                objectIds?.Count()
            );

            amDocumentRepository.LinkObjects(id, objectIds);
        }

        public IEnumerable<DocumentFolder> GetDocumentFoldersForCurrentPerson()
        {
            Log.Trace("");

            // personId stays null unless the current person holds the global AssetAdministrators
            // role; in that case their own id is passed to GetDocumentFolders.
            int? personId = null;
            if (personRightsService.HaveGlobalRole(currentPersonService.Get().iPersonId, Model.Database.RoleBehavior.BehaviorId.AssetAdministrators))
            {
                personId = currentPersonService.Get().iPersonId;
            }

            return amDocumentRepository.GetDocumentFolders(personId);
        }
    }

    #endregion
}
