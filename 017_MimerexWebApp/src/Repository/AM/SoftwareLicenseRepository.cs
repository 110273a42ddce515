/*
 * Reads and writes software license data with Dapper: license rows in tblLicHist, their assignment
 * rows in tblLicHistItem, extra linked products in LicDowngrade, and related documents, relations
 * and organizations. Each method opens a ConnectionScope, runs one SQL batch on its Connection
 * with the scope's Transaction, and disposes the scope before returning. Enumerable results are
 * buffered, so the rows are read before the scope is disposed. The Suggest methods return dynamic
 * rows for lookup lists, filtered by an optional accent- and case-insensitive substring.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.WebApp.Repository.AM
{
    /// <summary>
    /// Holds no fields, so each call depends only on its arguments and on the ConnectionScope it
    /// obtains.
    /// </summary>
    public class SoftwareLicenseRepository : ISoftwareLicenseRepository
    {
        /// <summary>
        /// Invalidates the license instead of deleting the row, recording who did it and the
        /// database server's GETDATE() time; SuggestCostCentre skips licenses whose InvalidatedDate
        /// is set.
        /// </summary>
        public void Delete(int softwareLicenseId, int personId)
        {
            string query = @"update tblLicHist set InvalidatedByPersonId = @personId, InvalidatedDate = GETDATE() where intLicHistId = @softwareLicenseId";

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(query, new { softwareLicenseId, personId }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Changes only the note text of an existing license–product link; if no link matches the
        /// pair, no row is updated and no error is raised.
        /// </summary>
        public void EditProduct(int softwareLicenseId, int productId, string notes)
        {
            string query = @"update LicDowngrade set [Desc] = @notes where LicHistId = @softwareLicenseId and ProductId = @productId";

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(query, new { softwareLicenseId, productId, notes }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Sums LicensesCount over the license's assignment rows rather than counting the rows. For
        /// example, rows holding 2 and 3 licenses give 5, and ISNULL turns the NULL sum for a
        /// license with no rows into 0.
        /// </summary>
        public int GetAssignedLicesesCount(int id)
        {
            string query = @"
    SELECT
			ISNULL(SUM(LicensesCount), 0) AS AssignedCount
		FROM tblLicHistItem
		WHERE lintLicHistId = @id";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<int>(query, new { id }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Loads one assignment by key through Dapper.Contrib's Get, which returns null when no row
        /// has that key.
        /// </summary>
        public tblLicHistItem GetAssignmentById(int assignmentId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Get<tblLicHistItem>(assignmentId, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Counts assignment rows, unlike GetAssignedLicesesCount, which sums their LicensesCount;
        /// rows of 2 and 3 licenses give 2 here.
        /// </summary>
        public async Task<int> GetAssignmentRowsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            string query = @"select COUNT(intLicHistItemId) from tblLicHistItem where lintLicHistId = @id";

            using (var scope = ConnectionScope.Get())
            {
                CommandDefinition cmd = new CommandDefinition(query, new { id }, transaction: scope.Transaction, cancellationToken: cancellationToken);
                return await scope.Connection.QueryFirstOrDefaultAsync<int>(cmd);
            }
        }

        /// <summary>
        /// Counts the documents attached to a license, with visibility limited by the join that
        /// AMDocumentsPermissionHelper supplies.
        /// </summary>
        public async Task<int> GetDocumentsCountAsync(int id, int personId, CancellationToken cancellationToken = default)
        {
            var permissionHelper = new AMDocumentsPermissionHelper();
            // The removed-date filter is applied after a LEFT JOIN, so a link with no matching
            // tblDocument row has a NULL dteRemoved and is still counted.
            string query = @"select count(*) from LicHistDocument LD
                        left join tDocument Doc on LD.AMDocumentId = Doc.AMDocumentId
					    left join tblDocument amdoc on amdoc.id = LD.AMDocumentId
					    " + permissionHelper.RightsJoin(false) + @"
                        where LD.LicHistId = @id
                        and amdoc.dteRemoved is null";

            using (var scope = ConnectionScope.Get())
            {
                // personId is not used by the visible SQL text, so only the fragment from
                // RightsJoin can consume it.
                CommandDefinition cmd = new CommandDefinition(query, new { id, personId }, transaction: scope.Transaction, cancellationToken: cancellationToken);
                return await scope.Connection.QueryFirstOrDefaultAsync<int>(cmd );
            }
        }

        /// <summary>
        /// Returns the organization node ids the person may read or modify, taken from one of two
        /// views.
        /// </summary>
        public IEnumerable<int> GetOrganizationsUserHasRightsTo(int personId, bool modify)
        {
            // The view name is inserted into the SQL by interpolation, but it can only be one of
            // these two fixed strings.
            string viewName = modify ? "vLicRight_Modify" : "vLicRight_Read";
            // A NULL NodeId comes back as 0, the same value that GetAllOrganizations adds to its
            // list.
            string query = $"select ISNULL(NodeId,0) from {viewName} where PersonId = @personId";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<int>(query, new { personId }, transaction: scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Lists the ids of active organization nodes, selected through fixed class and kind codes,
        /// and appends 0.
        /// </summary>
        public IEnumerable<int> GetAllOrganizations()
        {
            // UNION removes duplicates, so 0 appears once even if a node with id 0 also matches.
            string query = $@"
                select n.intNodeId
                from tblNode n
				join NodeCust nc on nc.NodeId = n.intNodeId
				join tblKind k on k.intKindCode = 48
				join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId = k.intKindId
                where n.lintClassId = 51  and n.IsActive = 1

                union
                select 0";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<int>(query, transaction: scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Returns the link row for the license and product, or null when there is none.
        /// </summary>
        public LicDowngrade GetLinkedProduct(int licenseId, int productId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<LicDowngrade>("select * from LicDowngrade where LicHistId = @licenseId and ProductId = @productId", new {licenseId, productId}, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Counts distinct products for a license: its primary product plus all its LicDowngrade
        /// products.
        /// </summary>
        public async Task<int> GetProductsCountAsync(int id, CancellationToken cancellationToken = default)
        {
            // UNION removes duplicates. For example, primary product 10 with linked products 10
            // and 12 counts 2, not 3.
            string query = @"select count(P.ProductId) from (
                    select  lintProductId ProductId from tblLicHist where intLicHistId = @id
	                union
                    select distinct ProductId from LicDowngrade where LicHistId = @id
                ) P";

            using (var scope = ConnectionScope.Get())
            {
                CommandDefinition cmd = new CommandDefinition(query, new { id }, transaction: scope.Transaction, cancellationToken: cancellationToken);
                return await scope.Connection.QueryFirstOrDefaultAsync<int>(cmd );
            }
        }

        /// <summary>
        /// Reports whether another assignment of the license already targets the node. Excluding
        /// assignmentId keeps an assignment from clashing with itself; an id that matches no row
        /// excludes nothing.
        /// </summary>
        public bool IsNodeAlreadyAssigned(int licenseId, int assignmentId, int objectId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // "select top 1 1" returns either one row or none, and QueryFirstOrDefault<bool>
                // maps no row to false.
                return scope.Connection.QueryFirstOrDefault<bool>(@"
            select top 1 1 from tblLicHistItem where lintLicHistId = @licenseId and NodeId = @objectId and intLicHistItemId != @assignmentId", new { licenseId, assignmentId, objectId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Deletes the link and then runs spRefreshLicProductCoverage in the same batch and
        /// transaction, so the procedure sees the link already removed.
        /// </summary>
        public void RemoveProduct(int softwareLicenseId, int productId)
        {
            string query = @"delete LicDowngrade where LicHistId = @softwareLicenseId and ProductId = @productId exec spRefreshLicProductCoverage";

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(query, new { softwareLicenseId, productId }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// True when some NodeId holds more than one assignment row of the license. GROUP BY puts
        /// NULLs in one group, so two rows without a node also count as a match.
        /// </summary>
        public bool IsAssignedToSameObject(int licenseId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(@"select top 1 1 from tblLicHistItem where lintLicHistId = @licenseId group by NodeId having count(lintLicHistId) > 1", new { licenseId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Checks all LicRight rows, not those of one person, for any that can modify and are tied
        /// to a node.
        /// </summary>
        public bool ShowOrganizationField()
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(@"select top 1 1 from LicRight where CanModify = 1 and NodeId is not null", transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Ranks licenses and free assignment rows that could cover the product on the object, best
        /// candidate first in the Priority column.
        /// </summary>
        public IEnumerable<dynamic> SuggestLicenseForProduct(string sample, int productId, int objectId, string activationKey, bool userLicenseOnly)
        {
            // Only fixed SQL fragments are interpolated, chosen by objectId, productId and
            // userLicenseOnly. The user-supplied values go in as parameters.
            string query = $@"
                    select
	                    aux2.*, 
                        LicKind,
	                    prod.txtName PrimaryProduct,
	                    ROW_NUMBER() OVER(ORDER BY aux2.AssignPriority asc, aux2.intLicHistItemId desc) [Priority]
                    from (
	                    SELECT *
	                    FROM (
		                    SELECT 
			                    B.*,
			                    B.intLicHistId Id,
			                    B.intLicHistItemId ItemId,
                                B.LicenseCount [Count],
			                    B.intCount AvailableLicenses,
			                    LH2.txtLicName [Name],
			                    LH2.dteDate ValidFrom,
			                    LH2.lintProductId LicProductId
		                    FROM (
                                    {(objectId>0 ? @"
				                    SELECT  /* nepřiřazené položky, kde PRODUKT je produkt i nahradni produkt */
					                    vSwLic_ProductComputer.intLicHistId,
					                    vSwLic_ProductComputer.intLicHistItemId,
					                    vSwLic_ProductComputer.ActivationKey,
					                    vSwLic_ProductComputer.txtDepartment,
					                    LicKindId,
					                    tLH.LicenseCount,
					                    lhi.LicensesCount AS intCount
				                    FROM 
					                    vSwLic_ProductComputer
					                    LEFT JOIN tblLicHist tLH ON vSwLic_ProductComputer.intLicHistId = tLH.intLicHistId
					                    LEFT JOIN tblLicHistItem lhi ON vSwLic_ProductComputer.intLicHistItemId=lhi.intLicHistItemId
				                    WHERE " + (productId > 0 ? "vSwLic_ProductComputer.lintProductId=@productId AND " : "") + @" vSwLic_ProductComputer.NodeId IS NULL
				                    UNION ALL
                                    " : "")}
				                    SELECT /* licence bez položek, kde PRODUKT je produkt i nahradni produkt */
					                    LH.intLicHistId,
					                    NULL intLicHistItemId,
					                    LH.txtActivationKey ActivationKey,
					                    LH.txtDepartment,
					                    LH.LicKindId,
                                        LH.LicenseCount,
					                    CASE WHEN LH.LicTypeId = 2 THEN 999999
						                    ELSE LH.LicenseCount - ISNULL(LHA.intActiveAssignedCount, 0)
					                    END AS intCount
				                    FROM (
						                    SELECT 
							                    lh.intLicHistId,
							                    lh.txtActivationKey,
							                    lh.txtDepartment,
							                    lh.LicenseCount,
							                    lh.LicTypeId,
							                    lh.LicKindId
						                    FROM tblLicHist lh
							                    join LicProductCoverage lpc on lpc.LicHistId=lh.intLicHistId and lpc.ProductId=lh.lintProductId
						                    WHERE {(productId > 0 ? "lpc.ProductId=@productId and " : "")} lh.IsValid=1
							                    and lh.LicKindId!=case when (select 1 from vNodeProperty where KindCode=5 and NodeId=@objectId)=1 then 0 else 2 end
							                    and (lpc.ProductPackId is null or lh.CoverPackPartsWithoutPackageInstalled = 1)
					                    ) AS LH
					                    LEFT JOIN 
							                    (SELECT /* pocet pridelenych polozek */
								                    lintLicHistId,
								                    SUM(LicensesCount) AS intActiveAssignedCount
							                    FROM tblLicHistItem
							                    GROUP BY lintLicHistId) AS LHA 
						                    ON LH.intLicHistId=LHA.lintLicHistId
					                    WHERE LH.LicTypeId IN (2, 3) 
						                    OR (LH.LicenseCount - ISNULL(LHA.intActiveAssignedCount, 0)) > 0
			                    ) AS B
			                    INNER JOIN tblLicHist AS LH2 ON B.intLicHistId=LH2.intLicHistId
			                    LEFT JOIN vLicHist_InvoiceDocumentLast AS idl ON B.intLicHistId=idl.LicHistId
			                    LEFT JOIN tblDocument AS D ON D.id=idl.AMDocumentId
			                    LEFT JOIN LicType LCT ON LCT.id=LH2.LicTypeId
			                    LEFT JOIN vNodeProperty pklo on pklo.NodeId = LH2.OrganizationNodeId and pklo.KindCode=48 and pklo.InheritedFromNodeId is null
                                LEFT JOIN NodeCust ncl on ncl.NodeId = pklo.NodeId
			                    LEFT JOIN vNodeProperty pkno on pkno.NodeId = @objectId and pkno.KindCode=48
                                LEFT JOIN NodeCust ncn on ncn.NodeId = pkno.NodeId
			                    WHERE (LH2.OrganizationNodeId is null or isnull(ncl.OrganizationName,'')=isnull(ncn.OrganizationName,''))
		                    ) AS AUX
	                    left join (
		                    select
			                    NodeId,
			                    Centre
		                    from vNodeCostCentre
	                    ) cc on cc.NodeId=@objectId
	                    cross apply (
		                    select 
			                    case isnull(AUX.txtDepartment,'')
				                    when cc.Centre then 1 
				                    when '' then 2
				                    else 5
			                    end + 
			                    case when isnull(AUX.ActivationKey,'')=@activationKey 
				                    then 0 
				                    else 2 
			                    end AssignPriority
	                    ) prio
	                    outer apply (select top 1 1 Pack from tblProductPack where lintProductPackId=AUX.LicProductId) pp
                    ) aux2
                    left join LicHistCust AS CLICHIST on CLICHIST.LicHistId = aux2.intLicHistId
                    left join LicKind lk on lk.id=aux2.LicKindId
                    left join tblProduct prod on prod.intProductId = aux2.LicProductId
                    where ((aux2.Name + ' ' + prod.txtName) LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
                    {(userLicenseOnly ? "and aux2.LicKindId = 2" : "")}
                    ";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query(query, new { sample, productId, objectId, activationKey }, scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Without a licenseId, lists the distinct activation keys of all items and licenses that
        /// match the sample. With one, returns only that license's own key and ignores the sample.
        /// </summary>
        public IEnumerable<dynamic> SuggestActivationKey(string sample, int? licenseId)
        {
            // Despite its name, this variable holds the whole query text for either case.
            string where = licenseId == null
                ? @"
                    SELECT ActivationKey as Name
                    FROM (
	                    SELECT ActivationKey FROM tblLicHistItem WHERE NOT(ActivationKey IS NULL)
	                    UNION
	                    SELECT txtActivationKey ActivationKey FROM tblLicHist WHERE NOT(txtActivationKey IS NULL)
                    ) AS Aux
                    where (ActivationKey LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')"
                : @"
                    SELECT txtActivationKey as Name FROM tblLicHist WHERE intLicHistId = @licenseId and txtActivationKey IS NOT NULL";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query(where, new { sample, licenseId }, transaction: scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Collects cost centre names from valid licenses, from items, and from the department
        /// property of visible active nodes. UNION removes duplicates, and the names are sorted for
        /// the suggestion list.
        /// </summary>
        public IEnumerable<dynamic> SuggestCostCentre(string sample)
        {
            string query = @"
                    SELECT txtDepartment as Name
                    FROM (
	                    SELECT txtDepartment FROM tblLicHist WHERE NOT(txtDepartment IS NULL) AND InvalidatedDate IS NULL
	                    UNION
	                    SELECT txtDepartment FROM tblLicHistItem WHERE NOT(txtDepartment IS NULL)
	                    UNION
	                    SELECT pkd.txtValue as txtDepartment
                        FROM vPropertyKind_Department pkd
                        JOIN tblNode n ON n.intNodeId = pkd.lintNodeId
                        WHERE n.IsHidden = 0
                        AND n.IsActive = 1
                        AND NOT(txtValue IS NULL)
                    ) AS Aux
                    where (txtDepartment LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '') ORDER BY txtDepartment";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query(query, new { sample }, transaction: scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Suggests inventory numbers from licenses and items; UNION removes duplicates, and the
        /// result is sorted and filtered by the sample.
        /// </summary>
        public IEnumerable<dynamic> SuggestInventoryNum(string sample)
        {
            string query = @"
                    SELECT txtInventoryNum as Name
                    FROM (
	                    SELECT txtInventoryNum FROM tblLicHist WHERE NOT(txtInventoryNum IS NULL)
	                    UNION
	                    SELECT txtInventoryNum FROM tblLicHistItem WHERE NOT(txtInventoryNum IS NULL)
                    ) AS Aux
                    where (txtInventoryNum LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
                    ORDER BY txtInventoryNum";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query(query, new { sample }, transaction: scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Suggests valid licenses by name with an AvailableLicenses figure.
        /// </summary>
        public IEnumerable<dynamic> SuggestLicense(string sample)
        {
            string query = $@"
                    SELECT * FROM (
                        SELECT
                            l.intLicHistId Id,
                            l.txtLicName Name,
                            l.LicenseCount Count,
                            l.dteDate ValidFrom,
                            l.txtInventoryNum InventoryNumber,
                            p.txtName PrimaryProduct,
	                        CASE
		                        WHEN l.LicTypeId=2 THEN 999999
		                        WHEN l.IsValid=0 THEN 0
		                        ELSE ISNULL(CASE WHEN l.LicenseCount<0 THEN 0
			                        ELSE l.LicenseCount
			                        END
		                        ,0)
		                        - ISNULL(LA.intAssignedCount, 0)
	                        END	as AvailableLicenses
                        FROM tblLicHist l
                        join tblProduct p on p.intProductId = l.lintProductId
						LEFT JOIN
							(SELECT
								lintLicHistId,
								SUM(LicensesCount) AS intAssignedCount
							FROM tblLicHistItem
							WHERE NodeId IS NOT NULL
							GROUP BY lintLicHistId
							) AS LA ON l.intLicHistId=LA.lintLicHistId
                        WHERE l.IsValid = 1
                    ) AS T
                    where (Name LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '') ORDER BY Name";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query(query, new { sample }, transaction: scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Propagates a license's changed activation key to the items that still carried the old
        /// key, leaving items with other keys alone.
        /// </summary>
        public void UpdateLicenseItemsActivationKey(int licenseId, string oldActivationKey, string activationKey)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The explicit IS NULL branch is needed because "= NULL" is never true. With
                // oldActivationKey NULL, only items with no key are updated.
                scope.Connection.Execute(@"update tblLicHistItem set ActivationKey = @activationKey where lintLicHistId = @licenseId and ((@oldActivationKey is null and ActivationKey is null) or (@oldActivationKey is not null and ActivationKey = @oldActivationKey))", new { licenseId, oldActivationKey, activationKey }, scope.Transaction);
            }
        }

        /// <summary>
        /// Same propagation for the cost centre (txtDepartment), with NULL handled the same way.
        /// </summary>
        public void UpdateLicenseItemsCostCenter(int licenseId, string oldCostCenter, string costCenter)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(@"update tblLicHistItem set txtDepartment = @costCenter where lintLicHistId = @licenseId and ((@oldCostCenter is null and txtDepartment is null) or (@oldCostCenter is not null and txtDepartment = @oldCostCenter))", new { licenseId, oldCostCenter, costCenter }, scope.Transaction);
            }
        }

        /// <summary>
        /// Forces every assignment row of the license to hold exactly one license.
        /// </summary>
        public void SetLicenseAssignmentCountToOne(int licenseId)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("update tblLicHistItem set LicensesCount = 1 where lintLicHistId = @licenseId", new { licenseId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Moves the link from oldProductId to productId and replaces its note in one statement;
        /// nothing changes if the license has no link to oldProductId.
        /// </summary>
        public void UpdateLinkedProduct(int licenseId, int oldProductId, int productId, string notes)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("update LicDowngrade set ProductId = @productId, [Desc] = @notes where LicHistId = @licenseId and ProductId = @oldProductId ", new { licenseId, productId, oldProductId, notes }, scope.Transaction);
            }
        }

        /// <summary>
        /// Updates only while the stored primary product still equals oldProductId, so a stale
        /// oldProductId leaves the row unchanged.
        /// </summary>
        public void SetPrimaryProduct(int licenseId, int oldProductId, int productId, string notes)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(@"update tblLicHist set lintProductId = @productId, ProductNotes = @notes
                                                where intLicHistId = @licenseId and lintProductId = @oldProductId", new { licenseId, productId, oldProductId, notes }, scope.Transaction);
            }
        }

        /// <summary>
        /// True when another item of the same license already uses the key.
        /// </summary>
        public bool IsActivationKeyAlreadyUsed(int licenseId, int? assignmentId, string activationKey)
        {
            using (var scope = ConnectionScope.Get())
            {
                // With a NULL assignmentId, the != comparison is never true, so the count is 0 and
                // the result is false.
                string query = @"SELECT COUNT(*) Cnt 
                            FROM tblLicHistItem as LHI
                        WHERE ActivationKey=@activationKey AND lintLicHistId=@licenseId AND intLicHistItemId!=@assignmentId";

                // The COUNT is read as bool: 0 gives false and any positive count gives true.
                return scope.Connection.QueryFirstOrDefault<bool>(query, new { licenseId, assignmentId, activationKey }, scope.Transaction);
            }
        }

        /// <summary>
        /// Dapper expands the sequence into an IN list; an empty sequence returns no rows.
        /// </summary>
        public IEnumerable<tblLicHistItem> GetAssignments(IEnumerable<int> assignmentsIds)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tblLicHistItem>(@"select * from tblLicHistItem where intLicHistItemId in @assignmentsIds", new { assignmentsIds }, scope.Transaction, true);
            }
        }

        /// <summary>
        /// With perMachine true, returns false if any listed license is of the User kind; with
        /// perMachine false, returns false if any listed license is of another kind. Otherwise it
        /// returns true.
        /// </summary>
        public bool AreAllLicesesOfSpecificKind(string licenseIds, bool perMachine)
        {
            using (var scope = ConnectionScope.Get())
            {
                string comparison = perMachine ? "=" : "!=";

                // Parses the comma-separated ids and silently drops entries that are not integers.
                // For example, "3, x,5" gives [3, 5], and null or empty input gives an empty list.
                List<int> licenseIdList = (licenseIds ?? string.Empty)
                    .Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => int.TryParse(s.Trim(), out int value) ? (int?)value : null)
                    .Where(v => v.HasValue)
                    .Select(v => v.Value)
                    .ToList();

                // Only "=" or "!=" is interpolated. The parameter is named perUser in both modes
                // and always carries LicenseKind.User.
                string query = $"select top 1 1 from tblLicHist where intLicHistId in @licenseIdList and LicKindId{comparison}@perUser";

                // ExecuteScalar returns 0 when no row matches, including for an empty id list, so
                // the method then returns true.
                int y = scope.Connection.ExecuteScalar<int>(query, new { licenseIdList, perUser = tblLicHist.LicenseKind.User }, scope.Transaction);

                return y != 1;
            }
        }

        /// <summary>
        /// Returns the ids produced by the ftLicHistRelations table function for the license.
        /// </summary>
        public List<int> GetRelatedLicenses(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<int>(@"select id from dbo.ftLicHistRelations(@id)
                ", new { id }, scope.Transaction).ToList();
            }
        }

        /// <summary>
        /// Counts the rows the same table function returns, without loading them.
        /// </summary>
        public async Task<int> GetRelatedLicensesCountAsync(int id, CancellationToken cancellationToken = default)
        {
            string query = @"select count(*) from dbo.ftLicHistRelations(@id)";

            using (var scope = ConnectionScope.Get())
            {
                CommandDefinition cmd = new CommandDefinition(query, new { id }, transaction: scope.Transaction, cancellationToken: cancellationToken);
                return await scope.Connection.QueryFirstOrDefaultAsync<int>(cmd);
            }
        }

        /// <summary>
        /// Returns one entry per relation type, named by BeginName with its positive id.
        /// Directional types add a second entry named by EndName with the negated id, so type 4
        /// gives (BeginName, 4) and (EndName, -4).
        /// </summary>
        public IEnumerable<LicenseRelationTypesModel> GetSeparateRelationTypes()
        {
            string query = @"select BeginName RelationName, id RelationTypeId
                            from LicHistRelationType
                            union all
                            select EndName RelationName, -id RelationTypeId
                            from LicHistRelationType
                            where Directional = 1";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<LicenseRelationTypesModel>(query, transaction: scope.Transaction, buffered: true);
            }
        }

        /// <summary>
        /// Returns the relation row, or null when the id is unknown.
        /// </summary>
        public LicHistRelation GetRelation(int id)
        {
            string query = @"select * from LicHistRelation where id=@id";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<LicHistRelation>(query, new {id}, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Sets AutoAssigned on every assignment row of the license, whatever its current value.
        /// </summary>
        public void SetAllLicHistItemsToAutoAssigned(int licHistId)
        {
            string query = @"UPDATE tblLicHistItem SET AutoAssigned = 1 WHERE lintLicHistId = @licHistId";

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(query, new { licHistId }, transaction: scope.Transaction);
            }
        }
    }
}
