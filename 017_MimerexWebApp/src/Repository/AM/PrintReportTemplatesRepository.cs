/*
 * Reads and deletes print report templates and gathers the lookup data that goes with them:
 * template documents, document folders a person may use, enabled ID sequences, confirm types,
 * barcode kinds, and the people or organizations shown on transfer printouts. Each method opens
 * its own scope through ConnectionScope.Get and runs one SQL statement through Dapper. Most
 * methods pass scope.Transaction with the query. Only Delete begins and commits a transaction
 * itself. The person and organization lookups walk tblNodeParent, tblNode, tblHistory and NodeCust
 * to find the current or previous holder of an object node.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.Objects;
using Mimerex.WebApp.Repository.AM.Interfaces;
using System;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Database;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Mimerex.WebApp.ViewModels;

namespace Mimerex.WebApp.Repository.AM
{
    public class PrintReportTemplatesRepository : IPrintReportTemplatesRepository
    {
        /// <summary>
        /// Returns all columns of all template rows, and is the one query here that passes no
        /// transaction.
        /// </summary>
        public IEnumerable<PrintReportTemplate> GetPrintReportTemplates()
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<PrintReportTemplate>("select * from PrintReportTemplate");
            }
        }

        public IEnumerable<PrintReportTemplateInfo> GetPrintReportTemplateList()
        {
            // RepFile is empty when no .rep document is joined, and HtmFile is empty whenever one
            // is, so a .rep file takes precedence. Content starting with bytes 0xFFFE is read as
            // UTF-16 and its first character is dropped. For example, 0xFFFE4100 gives "A". Any
            // other content is read as single-byte varchar. A template with several matching
            // documents yields one row per combination.
            var sql = @"
select
	pt.id,
	pt.[Name],
	case
		when rd.PrintReportTemplateId is null then ''
		when convert(varchar(6), rd.oDocument, 1) = '0xFFFE' then substring(convert(nvarchar(max), rd.oDocument), 2, len(rd.oDocument))
		else convert(varchar(max), rd.oDocument)
	end as RepFile,
	case
		when rd.PrintReportTemplateId is not null then ''
		when convert(varchar(6), hd.oDocument, 1) = '0xFFFE' then substring(convert(nvarchar(max), hd.oDocument), 2, len(hd.oDocument))
		else convert(varchar(max), hd.oDocument)
	end as HtmFile
from PrintReportTemplate pt
	left join tDocument rd on rd.PrintReportTemplateId = pt.id and right(rd.sDocument, 4) = '.rep'
	left join tDocument hd on hd.PrintReportTemplateId = pt.id and (right(hd.sDocument, 4) = '.htm' or right(hd.sDocument, 5) = '.html')
";
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<PrintReportTemplateInfo>(sql, transaction: scope.Transaction);
            }
        }

        public IEnumerable<DocumentFolder> GetDocumentFolderListForPerson(int personId, DocumentsViewModel.DocumentFolders documentFolders)
        {
            string filterDocumentFolders;
            // All adds no filter and Objects keeps only folders flagged Objects = 1. Any other
            // enum value throws, so a new enum member needs its own case here.
            switch (documentFolders)
            {
                case DocumentsViewModel.DocumentFolders.All:
                    filterDocumentFolders = string.Empty;
                    break;
                case DocumentsViewModel.DocumentFolders.Objects:
                    filterDocumentFolders = @"where DF.Objects = 1";
                    break;
                default:
                    throw new ArgumentException($"Unknown type of document folder: {documentFolders}");
            }

            // Asset administrators see every folder. Everyone else is limited by the inner join
            // below.
            bool isAssetAdministrator = tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true);

            // The inner join keeps only folders on which the person holds a CanModify right,
            // either directly or through a role. The left join to tRolePerson keeps direct person
            // rights that have no role row.
            var join = isAssetAdministrator ? "" : $@"  join (
	                                                                                select distinct DFR.DocumentFolderId
	                                                                                from DocumentFolderRight as DFR
	                                                                                left join tRolePerson RP on RP.liRolePersonRoleId = DFR.RoleId
	                                                                                where (DFR.PersonId = @personId or RP.liRolePersonPersonId = @personId) 
		                                                                                and DFR.CanModify = 1 
                                                                                ) as rights on rights.DocumentFolderId = DF.id ";

            // Only personId is a parameter. The join and filter fragments are fixed strings chosen
            // above, never caller text.
            var completeSql = $@"select distinct DF.* 
from DocumentFolder DF
{join}
{filterDocumentFolders}";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<DocumentFolder>(completeSql, new { personId }, scope.Transaction);
            }
        }

        public IEnumerable<SequenceInfo> GetEnabledSequenceInfoList()
        {
            // Keeps used sequences that are either id 3 or of type 3, and blanks the name for id
            // 3. Hint shows one '#' per digit of NextNumber between prefix and suffix. For
            // example, prefix 'INV-', NextNumber 1234 and no suffix give 'INV-####'.
            var sql = @"select
	intIdSeqId id,
	case when intIdSeqId=3 then null else sName end [Name],
	isnull(txtPrefix,'')+replicate('#',len(NextNumber))+isnull(txtSuffix,'') Hint
from tblIdSeq
where bUse=1
	and (intIdSeqId=3 or IdSeqTypeId=3)";
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<SequenceInfo>(sql, transaction: scope.Transaction);
            }
        }

        public IEnumerable<TransferConfirmType> GetTransferConfirmTypeList(string transferConfirmTypeIds)
        {
            // The ids arrive as one comma-separated string and are split into rows by
            // ftCommaListToTableIds.
            var sql = "select id,Name from TransferConfirmType where id in (select id from ftCommaListToTableIds(@transferConfirmTypeIds))";
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<TransferConfirmType>(sql, new { transferConfirmTypeIds }, scope.Transaction);
            }
        }

        public PrintTemplateTransferObject GetHandingOverPerson(int loggedOnPersonId, int? loggedOnPersonNodeId, int objectNodeId)
        {
            // Starting from the logged-on person's row, the query finds the object's current
            // class-7 parent. It then takes the newest history entry with flags 768 whose op node
            // differs from that parent (0 when there is none), and uses that entry's second op
            // node if it is class 7. Otherwise it falls back to @personNodeId. Name, location and
            // number come from NodeCust for the chosen node.
            var sql = @"select top 1
	case when prevu.intNodeId is null then @personNodeId else prevu.intNodeId end ObjectId,
	nc.[User] [Name],
	nc.[Location] [Location],
	nc.[PersonalNumber] [PersonalNumber]
from tPerson logp
	left join tblNodeParent np on np.lintNodeId=@nodeId
	left join tblNode curru on curru.intNodeId=np.lintParentNodeId and curru.lintClassId=7
	left join tblHistory h on h.lintNodeId=@nodeId and h.intFlags=768 and h.lintOpNodeId!=isnull(curru.intNodeId,0)
	left join tblNode prevu on prevu.intNodeId=h.lintOp2NodeId and prevu.lintClassId=7
    left join NodeCust nc on nc.NodeId = case when prevu.intNodeId is null then @personNodeId else prevu.intNodeId end
where logp.iPersonId=@personId
order by h.dteDateTime desc";

            using (var scope = ConnectionScope.Get())
            {
                // QueryFirst throws when no tPerson row matches loggedOnPersonId.
                return scope.Connection.QueryFirst<PrintTemplateTransferObject>(sql, new { personId = loggedOnPersonId, personNodeId = loggedOnPersonNodeId, nodeId = objectNodeId }, scope.Transaction);
            }
        }

        public PrintTemplateTransferObject GetRecipientPerson(int loggedOnPersonId, int? loggedOnPersonNodeId, int objectNodeId)
        {
            // The recipient is chosen in order: the asset's responsible person, then its current
            // class-7 parent, then the logged-on person's node. The join to nc2 repeats the same
            // case so the details match ObjectId.
            var sql = @"select
	case 
		when nc.PersonResponsibleForAsset is not null then nc.PersonResponsibleForAsset
		when cu.UserNodeId is not null then cu.UserNodeId
		else @personNodeId
	end ObjectId,
	nc2.[User] [Name],
	nc2.[Location] [Location],
	nc2.[PersonalNumber] [PersonalNumber]
from tPerson logp
	left join NodeCust nc on nc.NodeId = @nodeId
	left join (
		select
			np.lintNodeId,
			curru.intNodeId UserNodeId
		from tblNodeParent np 
			join tblNode curru on curru.intNodeId=np.lintParentNodeId and curru.lintClassId=7
	) cu on cu.lintNodeId=@nodeId
	left join NodeCust nc2 on nc2.NodeId=case 
		when nc.PersonResponsibleForAsset is not null then nc.PersonResponsibleForAsset
		when cu.UserNodeId is not null then cu.UserNodeId
		else @personNodeId
	end
where logp.iPersonId=@personId";

            using (var scope = ConnectionScope.Get())
            {
                // With no top 1, several class-7 parents give several rows, and QueryFirst takes
                // the first. It throws when the person row is missing.
                return scope.Connection.QueryFirst<PrintTemplateTransferObject>(sql, new { personId = loggedOnPersonId, personNodeId = loggedOnPersonNodeId, nodeId = objectNodeId }, scope.Transaction);
            }
        }

        public PrintTemplateTransferObject GetOriginalPerson(int objectNodeId)
        {
            // Reads the object's user from vAssetUser, with location from the same node's
            // NodeCust.
            var sql = @"
                SELECT 
                    au.[intNodeId] [ObjectId],
                    au.[User] [Name],
                    nc.[Location] [Location],
                    au.[PersonalNum] [PersonalNumber]
                FROM vAssetUser au
                    LEFT JOIN NodeCust nc on nc.NodeId = au.intNodeId
                WHERE
                    au.intNodeId = @nodeId
                ";

            using (var scope = ConnectionScope.Get())
            {
                // Returns null when vAssetUser has no row for the node.
                return scope.Connection.QueryFirstOrDefault<PrintTemplateTransferObject>(sql, new { nodeId = objectNodeId }, scope.Transaction);
            }
        }

        public PrintTemplateTransferObject GetHandingOverOrganization(int objectNodeId)
        {
            // The previous organization is the class-51 parent of the op node in the newest
            // flags-768 history entry that differs from the current class-51 parent. If the node
            // has no class-51 parent, the comparison with null matches no history row, so ObjectId
            // comes back null.
            var sql = @"select top 1
	prevorg.intNodeId [ObjectId],
	prevorg.txtName [Name],
	nc.[Address] [Location]
from tblNodeParent np
	left join tblNode currorg on currorg.intNodeId=np.lintParentNodeId and currorg.lintClassId=51
	left join tblHistory h on h.lintNodeId=@nodeId and h.intFlags=768 and h.lintOpNodeId!=currorg.intNodeId
	left join tblNodeParent np2 on np2.lintNodeId=h.lintOpNodeId
	left join tblNode prevorg on prevorg.intNodeId=np2.lintParentNodeId and prevorg.lintClassId=51
	left join NodeCust nc on nc.NodeId=prevorg.intNodeId
where np.lintNodeId=@nodeId
order by h.dteDateTime desc";

            using (var scope = ConnectionScope.Get())
            {
                // QueryFirst throws when the node has no tblNodeParent row.
                return scope.Connection.QueryFirst<PrintTemplateTransferObject>(sql, new { nodeId = objectNodeId }, scope.Transaction);
            }
        }

        public PrintTemplateTransferObject GetRecipientOrganization(int objectNodeId)
        {
            // Returns the object's current class-51 parent with its NodeCust address as Location.
            var sql = @"select top 1
	currorg.intNodeId [ObjectId],
	currorg.txtName [Name],
	nc.[Address] [Location]
from tblNodeParent np
	left join tblNode currorg on currorg.intNodeId=np.lintParentNodeId and currorg.lintClassId=51
	left join NodeCust nc on nc.NodeId=currorg.intNodeId
where np.lintNodeId=@nodeId";

            using (var scope = ConnectionScope.Get())
            {
                // Returns null when the node has no tblNodeParent row.
                return scope.Connection.QueryFirstOrDefault<PrintTemplateTransferObject>(sql, new { nodeId = objectNodeId }, scope.Transaction);
            }
        }

        public int GetTotalInvolvingObjectsCount(string nodeIds)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Union removes duplicates, so a node that is both a child and a responsibility
                // counts once. For example, ids '5,9', children of 5 {10,11} and assets of 9
                // {11,12} give 3.
                return scope.Connection.ExecuteScalar<int>(@"select count(*)
from (
	--child objects
	select
		np.lintNodeId
	from ftCommaListToTableIds(@nodeIds) ids
		join tblNodeParent np on np.lintParentNodeId=ids.id

	union

	--where user is responsible for
	select
		nc.NodeId
	from ftCommaListToTableIds(@nodeIds) ids
		join NodeCust nc on nc.PersonResponsibleForAsset=ids.id
	) t",new { nodeIds }, scope.Transaction);
            }
        }

        public List<PrintReportTemplate> GetPrintReportTemplatesOfTypes(IEnumerable<int> typeIds)
        {
            using(var scope = ConnectionScope.Get())
            {
                // Dapper expands typeIds into an IN list. Only id and Name are filled on the
                // returned templates.
                return scope.Connection.Query<PrintReportTemplate>(
                    "SELECT id, Name FROM PrintReportTemplate WHERE PrintReportTemplateTypeId in @typeIds", new { typeIds }, scope.Transaction).ToList();
            }
        }

        public void Delete(int id)
        {

            using (var scope = ConnectionScope.Get())
            {
                // The template's tDocument rows are deleted first, then the template row. Both run
                // in the transaction begun here and are committed together.
                scope.BeginTransaction();

                scope.Connection.Query("DELETE FROM tDocument WHERE PrintReportTemplateId = @id", new { id }, scope.Transaction);
                scope.Connection.Query("DELETE FROM PrintReportTemplate WHERE id = @id", new { id }, scope.Transaction);

                scope.CommitTransaction();
            }
        }

        public bool IsUsed(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // When no settings row references the template, the scalar is null and Dapper
                // returns false. A matching row returns 1, which reads as true.
                return scope.Connection.ExecuteScalar<bool>(@"
            SELECT 1
            FROM AssetAssignmentSettings
            WHERE ConfirmationPrintReportTemplateId = @id
                OR NotificationOfReturnedAssetPrintReportTemplateId = @id", new { id }, scope.Transaction);
            }
        }

        public IEnumerable<tblKindLoc> GetBarcodeKinds(int localeId)
        {
            // These kind codes select the kinds returned.
            var barcodeTypes = new[] { 11, 102, 12 };

            using (var scope = ConnectionScope.Get())
            {
                // The localized name for the requested locale is used when present. Otherwise
                // tblKind.txtName is returned.
                return scope.Connection.Query<tblKindLoc>(@"SELECT k.intKindId, ISNULL(l.mLocalization, k.txtName) LocalizedName
FROM tblKind k
LEFT JOIN tLocalization l on l.sTable = 'tblKind' and l.iLocaleId = @localeId and l.iRecordId = k.intKindId
WHERE k.intKindCode in @kindCodes", new { kindCodes = barcodeTypes, localeId }, scope.Transaction);
            }

        }
    }
}
