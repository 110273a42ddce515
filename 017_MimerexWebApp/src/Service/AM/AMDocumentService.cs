/*
 * Manages asset-management documents: two-stage deletion, restore, link counts, attachment lookup,
 * removal of object and license links, per-person access checks and document suggestions. Most
 * work goes through the AM document repository, with folder rights checked through the document
 * folder service. The current person's id comes from the injected current-person service on every
 * call, so the service holds no per-user state. Read, modify and delete checks let asset
 * administrators through directly and cache the repository answer for everyone else.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.AM.Objects;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Service.AM;

public class AMDocumentService : IAMDocumentService
{
    /// <summary>
    /// These three collaborators are built here with concrete types, while the document repository
    /// and current-person service come in through the constructor.
    /// </summary>
    public IAMDocumentRepository amDocumentRepository = new AMDocumentRepository();
    public IDocumentFolderService documentFolderService = new DocumentFolderService();
    public IUtilsService utilsService = new UtilsService();
    private readonly IDocumentRepository documentRepository;
    private readonly ICurrentPersonService currentPersonService;

    public AMDocumentService(IDocumentRepository documentRepository,
        ICurrentPersonService currentPersonService)
    {
        this.documentRepository = documentRepository;
        this.currentPersonService = currentPersonService;
    }

    /// <summary>
    /// The first delete on a document only marks it removed for the current person, and a later
    /// delete on the same, already removed document purges it. Ids are handled one at a time and
    /// nothing is rolled back, so a missing id or a denied id leaves the earlier ids in the list
    /// already deleted.
    /// </summary>
    public void Delete(IEnumerable<int> ids)
    {
        if (ids == null || !ids.Any())
        {
            throw new ArgumentNullException("Parameter ids is not set or has zero elements");
        }

        bool accessDenied = false;
        foreach (int id in ids)
        {
            var document = amDocumentRepository.GetById(id);

            if (document == null)
            {
                throw new ArgumentException($"Document with ID {id} does not exist.");
            }

            // A document is refused if the person lacks delete rights on its folder or if it
            // already has a sign date. The loop stops at the first refusal, and the exception is
            // only thrown after the loop ends.
            if (!documentFolderService.UserHasRightToDelete(document.DocumentFolderId, currentPersonService.GetCurrentPersonId()) || document.SignDate != null)
            {
                accessDenied = true;
                break;
            }

            // A set dteRemoved means the document was already soft-deleted, so its notification,
            // object, license and document rows are removed before the document itself is deleted
            // permanently.
            if (document.dteRemoved != null)
            {
                amDocumentRepository.DeleteFromNotifications(id);
                amDocumentRepository.DeleteFromObjects(id);
                amDocumentRepository.DeleteFromLicenses(id);
                amDocumentRepository.DeleteFromDocuments(id);
                amDocumentRepository.DeletePermanently(id);
            }
            else
            {
                amDocumentRepository.Delete(id, currentPersonService.GetCurrentPersonId());
            }
        }

        if (accessDenied)
        {
            throw new AccessViolationException(Localization.DocumentCouldNotBeRemoved);
        }
    }

    /// <summary>
    /// Restores use change rights on the folder, not delete rights. Ids whose documents are not
    /// removed are skipped without error, and the first id without rights ends the loop with
    /// earlier ids already restored.
    /// </summary>
    public void RestoreDeleted(IEnumerable<int> ids)
    {
        if (ids == null || !ids.Any())
        {
            throw new ArgumentNullException("Parameter ids is not set or has zero elements");
        }

        bool accessDenied = false;
        foreach (int id in ids)
        {
            var document = amDocumentRepository.GetById(id);

            if (document == null)
            {
                throw new ArgumentException($"Document with ID {id} does not exist.");
            }

            if (!documentFolderService.UserHasRightToChange(document.DocumentFolderId, currentPersonService.GetCurrentPersonId()))
            {
                accessDenied = true;
                break;
            }

            if (document.dteRemoved != null)
            {
                amDocumentRepository.RestoreDeleted(id);
            }
        }

        if (accessDenied)
        {
            throw new AccessViolationException(Localization.DocumentCouldNotBeRestored);
        }
    }

    public IEnumerable<AMDocumentsTypeModel> GetDocumentTypes() => amDocumentRepository.GetDocumentTypes();

    public tblDocument GetById(int id) => amDocumentRepository.GetById(id);

    public async Task<int> GetObjectCountForDocumentAsync(int id, CancellationToken cancellationToken = default)
    {
        // A zero or negative id returns 0 without querying the repository, and the two count
        // methods below do the same.
        if (id <= 0)
            return 0;
        
        var count = await amDocumentRepository.GetObjectCountForDocumentAsync(id,cancellationToken);
        return count;
    }

    public async Task<int> GetLicenseCountForDocumentAsync(int id, int personId, CancellationToken cancellationToken = default)
    {
        if (id <= 0)
            return 0;

        var count = await amDocumentRepository.GetLicenseCountForDocumentAsync(id, personId, cancellationToken);
        return count;
    }

    public async Task<int> GetAttachmentCountForDocumentAsync(int id, CancellationToken cancellationToken = default)
    {
        if (id <= 0)
            return 0;

        var count = await amDocumentRepository.GetAttachmentCountForDocumentAsync(id, cancellationToken);
        return count;
    }

    public IEnumerable<Mimerex.API.Common.Model.Database.tDocument> GetAttachmentsById(int id) => documentRepository.GetByAMDocumentId(id);

    /// <summary>
    /// Only objects on which the person holds the Change right are unlinked, and the rest are
    /// dropped without notice. The Where is deferred, so the right check runs once for Any and
    /// again when the repository enumerates the ids. Forbidden is thrown only when no object
    /// qualifies.
    /// </summary>
    public void RemoveObjectLinks(int id, IEnumerable<int> objectIds, int personId)
    {
        var objectIdsWithRights = objectIds.Where(objectId => API.AM.ObjectRight.CheckForUser(personId, objectId, API.AM.Model.ObjectRight.Right.Change));

        if (!objectIdsWithRights.Any())
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.CannotBeRemoved));
        }

        amDocumentRepository.RemoveObjectLinks(new List<int> { id }, objectIdsWithRights, personId);
    }

    public void RemoveLicenseLinks(int id, IEnumerable<int> licenseIds)
    {
        // As with object links, licenses the current user cannot manage are skipped, and Forbidden
        // is thrown only when none are left.
        var licenseIdsWithRights = licenseIds.Where(licenseId => API.AM.License.CanUserManage(licenseId));

        if (!licenseIdsWithRights.Any())
        {
            throw new CustomHttpException(HttpStatusCode.Forbidden, String.Format(Localization.CannotBeRemoved));
        }

        var documentCaption = GetById(id).IdNumber;

        // Context info is set on the same transaction before the links are removed, so both happen
        // in the one commit.
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.BeginTransaction();

            utilsService.SetContextInfo();
            amDocumentRepository.RemoveLicenseLinks(id, licenseIdsWithRights);
            scope.CommitTransaction();
        }
    }

    /// <summary>
    /// Asset administrators skip the cache. For others the answer is cached under a key such as
    /// AMDocumentId12_Person5_read, so a later rights change may not show until that entry is
    /// replaced. CanModify and CanDelete follow the same pattern with their own key suffixes.
    /// </summary>
    public bool CanRead(int id, int personId)
    {
        if (Models.Database.tPerson.HaveGlobalRoles(personId, Models.Database.tPerson.GlobalRoles.AssetAdministrators))
            return true;

        return API.Utils.CacheUtil.GetOrCreateCachedItem($"AMDocumentId{id}_Person{personId}_read", () => amDocumentRepository.CanRead(id, personId));
    }

    public bool CanModify(int id, int personId)
    {
        if (Models.Database.tPerson.HaveGlobalRoles(personId, Models.Database.tPerson.GlobalRoles.AssetAdministrators))
            return true;

        return API.Utils.CacheUtil.GetOrCreateCachedItem($"AMDocumentId{id}_Person{personId}_modify", () => amDocumentRepository.CanModify(id, personId));
    }

    public bool CanDelete(int id, int personId)
    {
        if (Models.Database.tPerson.HaveGlobalRoles(personId, Models.Database.tPerson.GlobalRoles.AssetAdministrators))
            return true;

        return API.Utils.CacheUtil.GetOrCreateCachedItem($"AMDocumentId{id}_Person{personId}_delete", () => amDocumentRepository.CanDelete(id, personId));
    }

    public IEnumerable<object> SuggestDocument(string sample, AddDocumentType addDocumentType)
    {
        // A null or empty sample uses the overload without a search text, and the current person
        // is passed in both cases.
        if (string.IsNullOrEmpty(sample))
            return amDocumentRepository.SuggestDocument(currentPersonService.GetCurrentPersonId(), addDocumentType);
        return amDocumentRepository.SuggestDocument(sample, currentPersonService.GetCurrentPersonId(), addDocumentType);
    }
}
