/*
 * Data access for asset-management documents, run as SQL through Dapper over the connection and
 * transaction that ConnectionScope.Get() provides for each call. A document row in tblDocument can
 * be soft-deleted by stamping removal fields and restored by clearing them, or hard-deleted.
 * Separate methods remove the rows in other tables that reference a document id, and
 * DeletePermanently removes the tblDocument row itself. Reads cover counts of linked objects,
 * licenses and attachments, per-person folder rights (read, modify, delete), and suggestion lists.
 * The suggestion lists share SQL fragments built by Rights and DocumentType, which narrow results
 * by the caller's folder rights and by the kind of link being added.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.ViewModels;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.AM
{
    public class AMDocumentRepository : IAMDocumentRepository
    {
        /// <summary>
        /// Returns null when no tblDocument row has this id, because QueryFirstOrDefault yields the
        /// default for a reference type.
        /// </summary>
        public tblDocument GetById(int id)
        {
            var strSql = @"select top 1 * from tblDocument where id = @id";

            using (var conn = ConnectionScope.Get()) {
                return conn.Connection.QueryFirstOrDefault<tblDocument>(strSql, new { id }, transaction: conn.Transaction);
            }
        }

        /// <summary>
        /// Each of these four helpers deletes every row in one table that references the document
        /// id: alerts, object links, license links and attachments. None of them touches
        /// tblDocument itself.
        /// </summary>
        public void DeleteFromNotifications(int id)
        {
            var strSql = @"DELETE FROM TransferConfirmAlert WHERE DocumentId = @id";

            using (var conn = ConnectionScope.Get()) {
                conn.Connection.Execute(strSql, new { id }, transaction: conn.Transaction);
            }
        }

        public void DeleteFromObjects(int id)
        {
            var strSql = @"DELETE FROM NodeDocument WHERE AMDocumentId = @id";

            using (var conn = ConnectionScope.Get()) {
                conn.Connection.Execute(strSql, new { id }, transaction: conn.Transaction);
            }
        }

        public void DeleteFromLicenses(int id)
        {
            var strSql = @"DELETE FROM LicHistDocument WHERE AMDocumentId = @id";

            using (var conn = ConnectionScope.Get()) {
                conn.Connection.Execute(strSql, new { id }, transaction: conn.Transaction);
            }
        }

        public void DeleteFromDocuments(int id)
        {
            var strSql = @"DELETE FROM tDocument WHERE AMDocumentId = @id";

            using (var conn = ConnectionScope.Get()) {
                conn.Connection.Execute(strSql, new { id }, transaction: conn.Transaction);
            }
        }

        /// <summary>
        /// Removes the tblDocument row outright, whereas Delete only marks it removed.
        /// </summary>
        public void DeletePermanently(int id)
        {
            var strSql = @"DELETE FROM tblDocument WHERE id = @id";

            using (var conn = ConnectionScope.Get()) {
                conn.Connection.Execute(strSql, new { id }, transaction: conn.Transaction);
            }
        }

        /// <summary>
        /// Soft delete: it stamps the database's UTC time and the acting person, and the row stays
        /// in place. Queries such as SuggestDocument filter on dteRemoved is null, so marked rows
        /// drop out of them.
        /// </summary>
        public void Delete(int id, int personId)
        {
            var strSql = @"UPDATE tblDocument SET dteRemoved=GETUTCDATE(), liRemovedPersonId=@personId WHERE id = @id";

            using (var conn = ConnectionScope.Get()) {
                conn.Connection.Execute(strSql, new { id, personId }, transaction: conn.Transaction);
            }
        }

        /// <summary>
        /// Reverses Delete by clearing both removal fields, so the document shows up again in
        /// queries that filter on dteRemoved.
        /// </summary>
        public void RestoreDeleted(int id)
        {
            var strSql = @"UPDATE tblDocument SET dteRemoved=null, liRemovedPersonId=null WHERE id = @id";

            using (var conn = ConnectionScope.Get()) {
                conn.Connection.Execute(strSql, new { id }, transaction: conn.Transaction);
            }
        }

        public IEnumerable<AMDocumentsTypeModel> GetDocumentTypes()
        {
            // Each kind is paired with the sequence row whose id is one higher, so kind 3 takes
            // bUse from tblIdSeq row 4. Kinds with no such sequence row are dropped by the inner
            // join.
            var strSql = @"
                    select
	                    td.lintDocumentKindId as Id,
	                    td.txtText as Name,
	                    tis.bUse as HasNumberSequence
                    from tblDict td
                    join tblIdSeq tis on td.lintDocumentKindId = tis.intIdSeqId - 1
                    where td.lintDocumentKindId is not null";

            using (var conn = ConnectionScope.Get()) {
                return conn.Connection.Query<AMDocumentsTypeModel>(strSql, transaction: conn.Transaction);
            }
        }

        public async Task<int> GetObjectCountForDocumentAsync(int id, CancellationToken cancellationToken = default)
        {
            // Only active links count; links that RemoveObjectLinks has marked with
            // RemovedByPersonId are excluded.
            var strSql = @"select count(lintNodeId) from NodeDocument where RemovedByPersonId is null and AMDocumentId = @id";

            using (var conn = ConnectionScope.Get()) {
                return await conn.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(strSql, new { id }, conn.Transaction, cancellationToken: cancellationToken));
            }
        }

        public async Task<int> GetLicenseCountForDocumentAsync(int id, int personId, CancellationToken cancellationToken = default)
        {
            // Asset administrators count every license linked to the document. Other users only
            // count licenses whose organization node matches a read-right row for them. ISNULL
            // maps both sides to 0, so a license without an organization node matches a right row
            // whose NodeId is null.
            var licenseJoin = tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators)
                ? ""
                : "INNER JOIN vLicRight_Read LRR ON ISNULL(LRR.NodeId, 0) = ISNULL(LH.OrganizationNodeId, 0) AND LRR.PersonId = @personId";

            var strSql = $@"select count(AMDocumentId) from tblLicHist LH
join LicHistDocument LHD on LHD.LicHistId = LH.intLicHistId
{licenseJoin}
where LHD.AMDocumentId = @id";

            using (var conn = ConnectionScope.Get()) {
                return await conn.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(strSql, new { id, personId }, conn.Transaction, cancellationToken: cancellationToken));
            }
        }

        public async Task<int> GetAttachmentCountForDocumentAsync(int id, CancellationToken cancellationToken = default)
        {
            // Counts the rows in tDocument that reference this document, the same table
            // DeleteFromDocuments clears.
            string strSql = "select count(iDocumentId) from tDocument where AMDocumentId = @id";

            using (var conn = ConnectionScope.Get()) {
                return await conn.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(strSql, new { id }, conn.Transaction, cancellationToken: cancellationToken));
            }
        }

        //=============================AddDocument=============================

        public int Insert(tblDocument document)
        {
            using (var conn = ConnectionScope.Get()) {
                // Dapper.Contrib's Insert returns the new identity as a long, and this narrows it
                // to int.
                return (int)conn.Connection.Insert(document, transaction: conn.Transaction);
            }
        }

        public void RemoveObjectLinks(IEnumerable<int> ids, IEnumerable<int> objectIds, int personId)
        {
            // Object links are unlinked softly with a UTC timestamp and the person, not deleted.
            // Dapper expands each "in @list" parameter, so every pairing of the given ids and
            // object ids is affected.
            var strSql = @"update NodeDocument set RemovedDate = @today, RemovedByPersonId = @personId where lintNodeId in @objectIds and AMDocumentId in @ids";

            using (var conn = ConnectionScope.Get()) {
                conn.Connection.Execute(strSql, new { ids, objectIds, today = DateTime.UtcNow, personId }, transaction: conn.Transaction);
            }
        }

        public void RemoveLicenseLinks(int id, IEnumerable<int> licenseIds)
        {
            // Unlike object links, license links are hard-deleted, and only for the single
            // document id.
            var strSql = @"delete LicHistDocument where LicHistId in @licenseIds and AMDocumentId = @id";

            using (var conn = ConnectionScope.Get()) {
                conn.Connection.Execute(strSql, new { id, licenseIds }, transaction: conn.Transaction);
            }
        }

        public bool CanRead(int id, int personId)
        {
            // The person has a right either directly through dfr.PersonId or through membership in
            // the right's role. MAX over the matching right rows gives 1 if any of them grants
            // read. With no matching rows, the aggregate still returns one row holding null, which
            // the bool? read turns into false.
            var strSql = $@"select distinct 
	max(case when dfr.CanRead = 1 then 1 else 0 end) CanRead
from tblDocument D
join DocumentFolder df on df.id = D.DocumentFolderId
join DocumentFolderRight dfr on dfr.DocumentFolderId = df.id
left join tRolePerson rp on rp.liRolePersonRoleId = dfr.RoleId
		    where (dfr.PersonId = @personId or rp.liRolePersonPersonId = @personId) and D.id = @id";

            using (var conn = ConnectionScope.Get()) {
                return conn.Connection.QueryFirstOrDefault<bool?>(strSql, new { id, personId }, transaction: conn.Transaction) ?? false;
            }
        }

        /// <summary>
        /// Same shape as CanRead. Here too the null from no matching right is read through bool?
        /// with a false fallback.
        /// </summary>
        public bool CanModify(int id, int personId)
        {
            var strSql = $@"select distinct 
	max(case when dfr.CanModify = 1 then 1 else 0 end) CanModify
from tblDocument D
join DocumentFolder df on df.id = D.DocumentFolderId
join DocumentFolderRight dfr on dfr.DocumentFolderId = df.id
left join tRolePerson rp on rp.liRolePersonRoleId = dfr.RoleId
		    where (dfr.PersonId = @personId or rp.liRolePersonPersonId = @personId) and D.id = @id";

            using (var conn = ConnectionScope.Get()) {
                return conn.Connection.QueryFirstOrDefault<bool?>(strSql, new { id, personId }, transaction: conn.Transaction) ?? false;
            }
        }

        public bool CanDelete(int id, int personId)
        {
            // Uses the same aggregation as CanRead and CanModify, applied to the CanDelete flag.
            var strSql = $@"select distinct 
	max(case when dfr.CanDelete = 1 then 1 else 0 end) CanDelete
from tblDocument D
join DocumentFolder df on df.id = D.DocumentFolderId
join DocumentFolderRight dfr on dfr.DocumentFolderId = df.id
left join tRolePerson rp on rp.liRolePersonRoleId = dfr.RoleId
            where (dfr.PersonId = @personId or rp.liRolePersonPersonId = @personId) and D.id = @id";

            using (var conn = ConnectionScope.Get()) {
                return conn.Connection.QueryFirstOrDefault<bool?>(strSql, new { id, personId }, transaction: conn.Transaction) ?? false;
            }
        }

        /// <summary>
        /// With no search text, offers the 20 most recently created documents that are not
        /// soft-deleted.
        /// </summary>
        public IEnumerable<dynamic> SuggestDocument(int personId, AddDocumentType addDocumentType)
        {
            // Name joins IdNumber and Name with a space. For example, "A-1" and "Lease" give "A-1
            // Lease", a null IdNumber leaves just the name, and a null Name contributes an empty
            // string.
            var strSql =
                $@"
                    SELECT top 20
                        d.id Id,
                        case when d.IdNumber is null then '' else d.IdNumber + ' ' end + isnull(d.Name, '') Name,
                        d.lintDocumentKindId Type
                    FROM tblDocument d
                    join DocumentFolder df on df.id = d.DocumentFolderId
                    {Rights(personId)}
                    where d.dteRemoved is null
                    {DocumentType(addDocumentType)}
                    order by d.CreatedDate desc";

            using (var conn = ConnectionScope.Get()) {
                return conn.Connection.Query(strSql, new { personId }, transaction: conn.Transaction);
            }
        }

        public IEnumerable<dynamic> SuggestDocument(string sample, int personId, AddDocumentType addDocumentType)
        {
            // Filters on the composed Name, case- and accent-insensitively through the
            // Latin1_General_CI_AI collation. A null or empty sample skips the filter and returns
            // every visible document, ordered by Name and not limited to 20.
            var strSql =
                $@"
                     SELECT * FROM (
                        SELECT 
                            d.id Id,
                            case when d.IdNumber is null then '' else d.IdNumber + ' ' end + isnull(d.Name, '') Name,
                            d.lintDocumentKindId Type
                        FROM tblDocument d
                        join DocumentFolder df on df.id = d.DocumentFolderId
                        {Rights(personId)}
                        where d.dteRemoved is null
                        {DocumentType(addDocumentType)}
                    ) AS T 
                    where (Name LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '') ORDER BY Name";

            using (var conn = ConnectionScope.Get()) {
                return conn.Connection.Query(strSql, new { sample, personId }, transaction: conn.Transaction);
            }
        }

        //=============================AddDocument=============================

        private string Rights(int personId)
        {
            // For anyone without the asset-administrator global role, this adds an inner join to
            // folder-right rows resolved to a person id. The direct PersonId is preferred, with
            // role membership as the fallback, so only documents in folders where @personId has
            // some right row remain. Administrators get an empty fragment and see every folder.
            if (!tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators)) {
                return @"join (
					        select
						        dfr.DocumentFolderId,
						        coalesce(dfr.PersonId,rp.liRolePersonPersonId) PersonId,
                                dfr.CanRead
					        from DocumentFolderRight dfr
						        left join tRolePerson rp on rp.liRolePersonRoleId=dfr.RoleId
					        group by dfr.PersonId,rp.liRolePersonPersonId,dfr.DocumentFolderId,dfr.CanRead
				        ) dr on dr.DocumentFolderId=d.DocumentFolderId and dr.PersonId=@personId";
            }

            return "";
        }

        /// <summary>
        /// Object restricts to folders flagged for objects, and License to folders flagged for
        /// software licenses. Any other value adds no folder filter.
        /// </summary>
        private static string DocumentType(AddDocumentType addDocumentType)
        {
            return addDocumentType switch
            {
                AddDocumentType.Object => "and df.Objects = 1",
                AddDocumentType.License => "and df.SwLicenses = 1",
                _ => string.Empty,
            };
        }
    }
}
