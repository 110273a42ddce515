/*
 * Reads and writes license records (tblLicHist), their items binding licenses to nodes or external
 * objects, sharing rows, product coverage, relations between licenses, modify and read rights, and
 * external-object rows, using Dapper over SQL Server text. Every method that touches the database
 * opens its own scope from dbContext and passes the scope's transaction to Dapper, so several
 * calls share work only as far as that scope does. For auto-assignment, GetLicensesToAssign and
 * GetProductsInstallations list free capacity and uncovered installations, and AutoAssignNewItem
 * or AutoAssignExistingItem write the items. GetUninstalledProducts, GetItemsOutsideFilter and
 * GetItemsWhereAssignOnPackEnded return ids of auto-assigned items that no longer meet those
 * conditions. Filter strings are spliced into SQL text, and GetSQLPropertiesNames with
 * GetSelectPropsString turns their bracketed property names into extra NodeCust columns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM.Model.Database;
using Mimerex.Context.DB;
using Mimerex.API.AM.Model;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Implementation
{
	/// <summary>
	/// Holds no state of its own beyond what the base class keeps; all database access goes through
	/// the inherited dbContext.
	/// </summary>
	internal class LicenseRepository : RepositoryBase, ILicenseRepository
	{
		public LicenseRepository(IDbContext dbContext) : base(dbContext) { }

		/// <summary>
		/// Returns the item rows bound to node objectId, or an empty sequence. Dapper's Query
		/// buffers by default, so the rows are read before the scope is disposed at the end of the
		/// using.
		/// </summary>
		public IEnumerable<tblLicHistItem> GetByObjectId(int objectId)
		{
			Log.Trace("{ObjectId}", objectId);

			string query = @"select * from tblLicHistItem where NodeId=@objectId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<tblLicHistItem>(query, new { objectId }, scope.Transaction);
		}

		public tblLicHist GetById(int licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

			// The left joins keep the license when its organization node or product is missing;
			// Organization and Product are then null. FirstOrDefault yields null when no license
			// has this id.
			string query = @"select N.txtName Organization, P.FullName Product, * from tblLicHist LH
left join tblNode N on N.intNodeId =  LH.OrganizationNodeId
left join tblProduct P on P.intProductId = LH.lintProductId
where intLicHistId = @licenseId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<tblLicHist>(query, new { licenseId }, scope.Transaction).FirstOrDefault();
		}

		/// <summary>
		/// Dapper.Contrib updates the row matched by the entity's key with all mapped properties,
		/// so the entity must carry the key of an existing license.
		/// </summary>
		public void Update(tblLicHist license)
		{
			Log.Trace("");

			using (var scope = dbContext.GetScope())
				scope.Connection.Update<tblLicHist>(license, scope.Transaction);
		}

		public void SetContextInfo(int personId)
		{
			Log.Trace("{PersonId}", personId);

			// The timestamp is taken on the server in UTC rather than from the caller's clock;
			// both values go to spSetContextInfo.
			string query = @"declare @date datetime = GETUTCDATE()
                            exec spSetContextInfo @personId, @date";

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(query, new { personId }, scope.Transaction);
		}

		/// <summary>
		/// Dapper.Contrib inserts the item as given; the generated key is not passed back to the
		/// caller.
		/// </summary>
		public void Assign(tblLicHistItem item)
		{
			Log.Trace("");

			using (var scope = dbContext.GetScope())
				scope.Connection.Insert<tblLicHistItem>(item, scope.Transaction);
		}

		/// <summary>
		/// Returns the row count Dapper's Execute reports for the procedure call, which depends on
		/// the procedure's NOCOUNT setting.
		/// </summary>
		public int Release(int licenseItemId)
		{
			Log.Trace("{LicenseItemId}", licenseItemId);

			string query = @"exec spTakeLicence @licenseItemId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Execute(query, new { licenseItemId }, scope.Transaction);
		}

		/// <summary>
		/// Dapper.Contrib's Insert returns the new identity as long; the cast narrows it to the int
		/// id the callers use.
		/// </summary>
		public int Create(tblLicHist license)
		{
			Log.Trace("");

			using (var scope = dbContext.GetScope())
				return (int)scope.Connection.Insert<tblLicHist>(license, scope.Transaction);
		}

		public void Share(tblLicTrans sharedLicense)
		{
			Log.Trace("");

			using (var scope = dbContext.GetScope())
				scope.Connection.Insert<tblLicTrans>(sharedLicense, scope.Transaction);
		}

		/// <summary>
		/// Rewrites every sharing row for this product and node pair; when none exists nothing is
		/// inserted and no error is raised.
		/// </summary>
		public void UpdateSharing(int productId, int objectId, int licenseObjectId, string note)
		{
			Log.Trace("{ProductId} {ObjectId} {LicenseObjectId} {Note}", productId, objectId, licenseObjectId, note);

			string query = @"update tblLicTrans set LicNodeId = @licenseObjectId, txtDesc = @note where lintProductId = @productId and NodeId = @objectId";

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(query, new { productId, objectId, licenseObjectId, note }, scope.Transaction);
		}

		public void RemoveSharing(int productId, int objectId)
		{
			Log.Trace("{ProductId} {ObjectId}", productId, objectId);

			string query = @"delete from tblLicTrans where lintProductId = @productId and NodeId = @objectId";

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(query, new { productId, objectId }, scope.Transaction);
		}

		/// <summary>
		/// objectIds is a comma-separated id list handed to ftCommaListToTableIds; items on nodes
		/// whose parent is in the list and that belong to valid licenses with LicTypeId 4 are
		/// removed, and those licenses lose one unit per removed item.
		/// </summary>
		public void InvalidateOemLicences(string objectIds, int personId, DateTime date)
		{
			Log.Trace("{ObjectIds} {PersonId} {Date}", objectIds, personId, date);

			// #lic records the affected items before anything changes. In the update, the CASE
			// tests read the old LicenseCount, as SQL Server evaluates SET values against the
			// pre-update row: count 3 with 2 items gives 1 and clears InvalidatedDate and
			// InvalidatedByPersonId to NULL; count 2 with 2 items gives 0, below 1, so @date and
			// @personId are stamped. Assignments are unlinked from the items before the items are
			// deleted, so no LicHistItemAssign row keeps pointing at a deleted item.
			string query = @"
                if object_id('tempdb..#lic') is not null
	                drop table #lic

                create table #lic (licId int, itemId int)
                insert #lic
                select
	                lh.intLicHistId,
	                lhi.intLicHistItemId
                from ftCommaListToTableIds(@objectIds) ids
	                join tblNodeParent np on np.lintParentNodeId=ids.id
	                join tblLicHistItem lhi on lhi.NodeId=np.lintNodeId
	                join tblLicHist lh on lh.intLicHistId=lhi.lintLicHistId
                where lh.IsValid=1
	                and lh.LicTypeId=4

		        --snizeni poctu licenci
		        update lh set [LicenseCount] = [LicenseCount] - lc.itemsCount,
			        InvalidatedDate = case when [LicenseCount] - lc.itemsCount < 1 then @date else NULL end,
			        InvalidatedByPersonId = case when [LicenseCount] - lc.itemsCount < 1 then @personId else NULL end
                from tblLicHist lh
                join (select licId, count(*) itemsCount from #lic group by licId) lc on lc.licId = lh.intLicHistId

				--odstraneni polozek
	            update LicHistItemAssign set LicHistItemId=null where LicHistItemId in (select #lic.itemId from #lic)
				delete tblLicHistItem where intLicHistItemId in (select #lic.itemId from #lic)

                drop table #lic";

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(query, new { objectIds, personId, date }, scope.Transaction);
		}

		/// <summary>
		/// Returns every item row of the license; no further condition is applied to the items.
		/// </summary>
		public IEnumerable<tblLicHistItem> GetValidItems(int licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

			string query = @"select * from tblLicHistItem where lintLicHistId = @licenseId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<tblLicHistItem>(query, new { licenseId }, scope.Transaction);
		}

		/// <summary>
		/// licenseId is always sent as a parameter but only referenced when it has a value; null
		/// lists all auto-assign licenses.
		/// </summary>
		public IEnumerable<AutoAssignedLicense> GetLicensesToAssign(int? licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

			// The first union branch gives one capacity row per valid auto-assign license with
			// LicenseCount above 0: item id 0 and Cnt equal to LicenseCount minus all its items,
			// or -1 for LicTypeId 2 or 3. Example: count 5 with 3 items, one without a node, gives
			// Cnt 2, and the second branch adds that node-less item with Cnt 1; with 5 items the
			// HAVING drops the capacity row. Each row repeats per covered product, pack parts only
			// when CoverPackPartsWithoutPackageInstalled is 1. Ordering by item id descending puts
			// existing free items before the capacity row of the same license.
			string query = @"select
	            lic.LicHistId,
	            lic.LicHistItemId ItemId,
	            lic.Centre,
	            lic.Cnt,
	            lpc.ProductId,
	            lic.AutoAssignFilter,
	            nc.OrganizationName LicOrganization
            from (
		            /* volne polozky - licence */
		            select
			            lh.intLicHistId LicHistId,
			            0 LicHistItemId,
			            lh.txtDepartment Centre,
			            case when lh.LicTypeId NOT IN (2,3) then lh.ValidLicCnt-count(lhi.intLicHistItemId) else -1 end Cnt,
			            lh.AutoAssignFilter,
			            lh.CoverPackPartsWithoutPackageInstalled,
			            lh.OrganizationNodeId
		            from (
			            select
				            lh.LicenseCount ValidLicCnt,
				            lh.*
			            from tblLicHist lh
			            where lh.IsValid=1
					            and lh.LicenseCount > 0
			            ) lh
			            left join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
		            where lh.IsValid=1
			            and lh.AutoAssign=1
		            group by lh.intLicHistId,lh.lintProductId,lh.LicenseCount,lh.txtDepartment,lh.LicTypeId,lh.ValidLicCnt,lh.AutoAssignFilter,lh.CoverPackPartsWithoutPackageInstalled,lh.OrganizationNodeId
		            having lh.LicTypeId IN (2,3) or lh.LicenseCount-count(lhi.intLicHistItemId)>0
		
		            union all
		            /* volne polozky - polozky */
		            select
			            lh.intLicHistId,
			            lhi.intLicHistItemId,
			            lhi.txtDepartment,
			            1,
			            lh.AutoAssignFilter,
			            lh.CoverPackPartsWithoutPackageInstalled,
			            lh.OrganizationNodeId
		            from tblLicHist lh
			            join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId is null
		            where lh.IsValid=1
			            and lh.AutoAssign=1
		            group by lh.intLicHistId, lhi.intLicHistItemId, lh.lintProductId,lhi.txtDepartment,lh.AutoAssignFilter,lh.CoverPackPartsWithoutPackageInstalled,lh.OrganizationNodeId
	            ) lic
	            join LicProductCoverage lpc on lpc.LicHistId=lic.LicHistId
	            left join vNodeProperty pklo on pklo.NodeId=lic.OrganizationNodeId and pklo.KindCode=48 and pklo.InheritedFromNodeId is null
	            left join NodeCust nc on nc.NodeId=pklo.NodeId
            where (lic.CoverPackPartsWithoutPackageInstalled = 1 or lpc.ProductPackId is null)
            " + (licenseId.HasValue ? "and lic.LicHistId=@licenseId" : string.Empty) + @"
            order by lic.LicHistId, lic.LicHistItemId desc, lpc.ProductId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<AutoAssignedLicense>(query, new { licenseId }, scope.Transaction);
		}

		/// <summary>
		/// Returns node, product and cost centre for active installations that have no trial, no
		/// sharing row and no coverage yet, ordered so each node's products with the most pack
		/// members come first.
		/// </summary>
		public IEnumerable<ProductInstallation> GetProductsInstallations(IEnumerable<int> products, int? computerId, string filter, string organization)
		{
			Log.Trace("{ProductsCount} {ComputerId} {Filter} {Organization}", products?.Count() ?? 0, computerId, filter, organization);

			// Product ids are written into the SQL text as an IN list, so the sequence must
			// contain at least one id.
			string where = $" and p.intProductId in ({string.Join(", ", products)})";
			// Only a positive computerId narrows the result to one node; null or zero leaves all
			// nodes in.
			if (computerId != null && computerId > 0)
				where += $" and ipc.lintComputerNodeId={computerId}";

			string filterJoin = string.Empty;
			// The filter is raw SQL placed in parentheses; it may use the [@ObjectKind],
			// [@ObjectName] and [@ObjectPath] aliases of the node subquery, and any other
			// bracketed name becomes a column of the po join built below.
			if (!string.IsNullOrEmpty(filter))
			{
				where += $" and ({filter})";

				// Names come back as N'...' literals; the po join is added only when at least one
				// name matches a tblKind row, otherwise the filter's bracketed names have no
				// source column.
				string filterNames = GetSQLPropertiesNames(filter);
				if (filterNames != "")
				{
					string props = GetSelectPropsString(filterNames);
					if (!string.IsNullOrEmpty(props))
					{
						filterJoin = string.Format(@"left join (
	                        select nc.NodeId, {0}
	                        from NodeCust nc
                        ) po on po.NodeId=n.intNodeId", props);
					}
				}
			}

			// The organization value goes in as a parameter rather than into the text.
			if (!string.IsNullOrEmpty(organization))
			{
				where += $" and nc.OrganizationName=@organization";
			}

			// The first statement fills #tmp without returning rows, so the only result set Dapper
			// maps is the final select. CoverCnt counts tblProductPack rows whose pack is the
			// product, which drives the descending order; the final select drops pairs already
			// listed in vLicProductCoveredOnComputer.
			string query = $@"   if object_id('tempdb..#tmp') is not null drop table #tmp

   select
       n.intNodeId ObjectId,
       p.intProductId ProductId,
       nc.CC Centre,
       count(pp.lintProductId) CoverCnt
   into #tmp
   from tblProduct p
       join tblInstHist ipc on ipc.lintProductId=p.intProductId and ipc.Uninstalled is null and p.lintProductTypeId!=2
       join (
           select 
               n.intNodeId,
               d.txtText [@ObjectKind],
               txtName [@ObjectName],
               txtPath [@ObjectPath] 
           from tblNode n
               join tblDict d on d.lintClassId=n.lintClassId
           where n.IsActive = 1
       ) n on n.intNodeId=ipc.lintComputerNodeId
       left join (select NodeId, CostCenter CC from NodeCust) nc on nc.NodeId=n.intNodeId
       left join vInstTrial it on it.lintComputerNodeId=ipc.lintComputerNodeId and it.lintProductId=ipc.lintProductId
       left join vLicTrans lt on lt.NodeId=ipc.lintComputerNodeId and lt.lintProductId=ipc.lintProductId	
       left join tblProductPack pp on pp.lintProductPackId=p.intProductId
       {filterJoin}
   where it.lintProductId is null
       and lt.lintProductId is null
       {where}
   group by n.intNodeId, p.intProductId, nc.CC
   order by n.intNodeId, count(pp.lintProductId) desc, p.intProductId
   
   select
	    t.ObjectId,
	    t.ProductId,
	    t.Centre
   from #tmp t
	    left join vLicProductCoveredOnComputer lpcc on lpcc.ProductId=t.ProductId and lpcc.ComputerId=t.ObjectId
   where lpcc.ProductId is null
   order by t.ObjectId, t.CoverCnt desc, t.ProductId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<ProductInstallation>(query, new { organization }, scope.Transaction);
		}

		/// <summary>
		/// props is a comma list of N'...' literals from GetSQLPropertiesNames. For each tblKind
		/// with a listed txtName the query builds a fragment; with ColumnName Col1 and txtName
		/// Owner it is ", convert(nvarchar(255),nc.[Col1]) AS [Owner]", with style 104 added when
		/// KindDataTypeId is 2. FOR XML PATH joins the fragments and STUFF drops the first
		/// character, the leading comma. When no kind matches, the result is null.
		/// </summary>
		private string GetSelectPropsString(string props)
		{
			string query = @"
                        select stuff((select ', convert(nvarchar(255),nc.'+quotename(k.ColumnName) + case when k.KindDataTypeId = 2 then ',104' else '' end + ') AS '+quotename(k.txtName)
	                    from tblKind as k			   
	                    where txtName in (" + props + @")
	                    for xml path('')), 1, 1, '')";

			using (var scope = dbContext.GetScope())
				return scope.Connection.QueryFirstOrDefault<string>(query, new { }, scope.Transaction);
		}

		/// <summary>
		/// Collects distinct bracketed names from a filter as SQL string literals, in order of
		/// first appearance; returns an empty string when the filter has none.
		/// </summary>
		private string GetSQLPropertiesNames(string filter)
		{
			Log.Trace("{Filter}", filter);

			List<string> names = new List<string>();
			// [^@] skips names that start with @, which are the node aliases the queries provide
			// themselves, and the lazy .*? stops at the first closing bracket.
			Regex regex = new Regex(@"(\[([^@].*?)\])");

			foreach (Match item in regex.Matches(filter))
			{
				// Group 0 is the whole match including brackets, so "[Owner]" becomes "N'Owner'".
				string text = item.Groups[0].ToString().Replace("[", "N'").Replace(']', '\'');
				if (!names.Contains(text))
					names.Add(text);
			}

			// Example: "[Owner] = 'x' and [@ObjectName] like 'PC%' or [Owner] = 'y'" yields
			// "N'Owner'".
			return String.Join(", ", names);
		}

		/// <summary>
		/// For LicTypeId 2 or 3 the result is 1; otherwise LicenseCount minus the LicensesCount sum
		/// of items that have a node, e.g. 10 minus 7 gives 3, and the value can go negative. An
		/// unknown or invalidated license returns no row, which Dapper turns into 0.
		/// </summary>
		public int GetFreeLicensesCount(int licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

			string query = @"select
	                case when lh.LicTypeId in (2,3) then 1 else lh.LicenseCount - isnull(itm.cnt,0) end FreeLic
                from tblLicHist lh
	                left join (
		                select
			                lintLicHistId,
			                sum(LicensesCount) cnt
		                from tblLicHistItem
		                where NodeId is not null
		                group by lintLicHistId
	                ) itm on itm.lintLicHistId=lh.intLicHistId
                where lh.intLicHistId=@licenseId
	                and lh.InvalidatedDate is null";

			using (var scope = dbContext.GetScope())
				return scope.Connection.ExecuteScalar<int>(query, new { licenseId }, scope.Transaction);
		}

		/// <summary>
		/// ISNULL makes a license without node-bound items report 0 rather than null.
		/// </summary>
		public int GetAssignedLicensesCount(int licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

            string query = @"SELECT
			ISNULL(SUM(LicensesCount), 0) AS AssignedCount
		FROM tblLicHistItem
		WHERE NodeId IS NOT NULL
		AND lintLicHistId = @licenseId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.ExecuteScalar<int>(query, new { licenseId }, scope.Transaction);
		}

		/// <summary>
		/// Inserts one auto-assigned item with count 1, copying department and activation key, only
		/// when the license exists with AutoAssign 1, the node exists and no item already links
		/// them. NOCOUNT keeps the insert's row count out of the way of the scalar. When the insert
		/// is skipped, scope_identity is null in this batch and the method returns 0.
		/// </summary>
		public int AutoAssignNewItem(int licenseId, int objectId)
		{
			Log.Trace("{LicenseId} {ObjectId}", licenseId, objectId);

			string query = @"set nocount on

                insert into tblLicHistItem (lintLicHistId,NodeId,txtDepartment,ActivationKey,AutoAssigned,LicensesCount)
                select
	                lh.intLicHistId,
	                n.intNodeId,
	                lh.txtDepartment,
	                lh.txtActivationKey,
	                1,
                    1
                from tblLicHist lh
	                join tblNode n on n.intNodeId=@objectId
	                left join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId and lhi.NodeId=n.intNodeId
                where lh.intLicHistId=@licenseId
	                and lhi.NodeId is null
	                and lh.AutoAssign=1

                set nocount off

                select scope_identity() id";

			using (var scope = dbContext.GetScope())
				return scope.Connection.ExecuteScalar<int>(query, new { licenseId, objectId }, scope.Transaction);
		}

		/// <summary>
		/// Binds the item to the node only when the item's license has no other item on that node;
		/// returns 1 when bound and 0 when the guard blocks it.
		/// </summary>
		public int AutoAssignExistingItem(int itemId, int objectId)
		{
			Log.Trace("{ItemId} {ObjectId}", itemId, objectId);

			string query = @"update lhi 
                set NodeId=@objectId, AutoAssigned=1 
                from tblLicHistItem lhi
	                left join tblLicHistItem lhi2 on lhi2.NodeId=@objectId and lhi2.lintLicHistId=lhi.lintLicHistId
                where lhi.intLicHistItemId=@itemId
	                and lhi2.NodeId is null";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Execute(query, new { itemId, objectId }, scope.Transaction);
		}

		public void AssignItemToPreviousLicenseVersions(int itemId)
		{
			Log.Trace("{ItemId}", itemId);

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(@"exec spAssignLicenceItemToChildren @itemId", new { itemId }, scope.Transaction);
		}

		/// <summary>
		/// For each auto-assigned, node-bound item, row_number over its covered products' active
		/// installations ordered by installation id descending puts the highest id first; SQL
		/// Server sorts NULL last in descending order, so the first row is null only when no
		/// covered product is installed on the node. Example: products A and B covered, A
		/// installed, item excluded; neither installed, item returned.
		/// </summary>
		public IEnumerable<int> GetUninstalledProducts(int? computerId, int? licenseId)
		{
			Log.Trace("{ComputerId} {LicenseId}", computerId, licenseId);

			string query = $@"select
	            t.intLicHistItemId ItemId
            from (
	            select
		            lpc.LicHistId,
		            lhi.intLicHistItemId,
		            lhi.NodeId,
		            ih.intInstHistId,
		            row_number() over (partition by lhi.intLicHistItemId order by ih.intInstHistId desc) rn
	            from LicProductCoverage lpc
		            join tblLicHistItem lhi on lhi.lintLicHistId=lpc.LicHistId
		            left join tblInstHist ih on ih.lintComputerNodeId=lhi.NodeId and ih.Uninstalled is null and lpc.ProductId=ih.lintProductId
	            where lhi.AutoAssigned=1 
		            and lhi.NodeId is not null
		            {(computerId.HasValue ? "and lhi.NodeId=@computerId" : string.Empty)}
		            {(licenseId.HasValue ? "and lpc.LicHistId=@licenseId" : string.Empty)}
	            ) t
            where t.rn=1 
	            and t.intInstHistId is null";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<int>(query, new { computerId, licenseId }, scope.Transaction);
		}

		/// <summary>
		/// A null AutoAssignFilter and an empty one are treated alike and excluded. With
		/// computerId, the inner join keeps only licenses that have an item on that node.
		/// </summary>
		public IEnumerable<AutoAssignedLicense> GetLicensesWithFilter(int? licenseId = null, int? computerId = null)
		{
			Log.Trace("{LicenseId} {ComputerId}", licenseId, computerId);

			string query = $@"select lh.intLicHistId LicHistId,lh.AutoAssignFilter
                from tblLicHist lh
	                {(computerId.HasValue ? "join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId" : string.Empty)}
                where isnull(lh.AutoAssignFilter,'')!=''
	                and lh.AutoAssign=1
	                {(computerId.HasValue ? "and lhi.NodeId=@computerId" : string.Empty)}
                    {(licenseId.HasValue ? "and lh.intLicHistId=@licenseId" : string.Empty)}
                    ";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<AutoAssignedLicense>(query, new { licenseId, computerId }, scope.Transaction);
		}

		/// <summary>
		/// The passed filter is evaluated here, not the license's stored AutoAssignFilter;
		/// bracketed property names are resolved to NodeCust columns as in
		/// GetProductsInstallations.
		/// </summary>
		public IEnumerable<int> GetItemsOutsideFilter(int licenseId, string filter)
		{
			Log.Trace("{LicenseId} {Filter}", licenseId, filter);

			string names = GetSQLPropertiesNames(filter);
			string props = string.Empty;
			if (!string.IsNullOrEmpty(names))
			{
				string filterProps = GetSelectPropsString(names);
				props = @"left join (
	                    select nc.NodeId, " + filterProps + @"
	                    from NodeCust nc
                    ) po on po.NodeId=n.intNodeId";
			}

			// The subquery lists every active computer and auto-assign license pair with a
			// non-empty filter that passes the filter; auto-assigned items of licenseId not found
			// among those pairs are returned. An item with no node never matches, and when the
			// license itself has AutoAssign 0 or no filter, all its auto-assigned items come back.
			string query = $@"select
	            lhi.intLicHistItemId
            from tblLicHistItem lhi
	            left join (
		            select
			            n.intNodeId,
			            lh.intLicHistId
		            from tblLicHist lh
			            cross join (select 
					            intNodeId,
					            txtClass [@ObjectKind], 
					            txtName [@ObjectName], 
					            txtPath [@ObjectPath] 
				            from vNodeClass 
				            where IsActive = 1
					            and bComputer=1) n
			        {props}
		            where lh.AutoAssign=1
			            and isnull(lh.AutoAssignFilter,'')!=''
			            and ({filter})
	            ) lic on lic.intLicHistId=lhi.lintLicHistId and lic.intNodeId=lhi.NodeId
            where lhi.AutoAssigned=1
	            and lic.intNodeId is null  --pocitac je mimo oblast filtru
	            and lhi.lintLicHistId=@licenseId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<int>(query, new { licenseId }, scope.Transaction);
		}

		/// <summary>
		/// Groups the active installations of covered products per auto-assigned item on licenses
		/// with CoverPackPartsWithoutPackageInstalled 0. The HAVING keeps an item only when every
		/// matched coverage row has a pack id: an installed covered product with null pack id makes
		/// the minimum 0 and excludes the item. Items with no installed covered product never
		/// appear because the joins are inner.
		/// </summary>
		public IEnumerable<int> GetItemsWhereAssignOnPackEnded(int? computerId, int? licenseId)
		{
			Log.Trace("{ComputerId} {LicenseId}", computerId, licenseId);

			string query = $@"select
                   lhi.intLicHistItemId ItemId
                from tblLicHistItem lhi
                   join tblLicHist lh on lh.intLicHistId = lhi.lintLicHistId and lh.AutoAssign = 1 and lh.CoverPackPartsWithoutPackageInstalled = 0
                   join tblNode n on lhi.NodeId = n.intNodeId
                   join LicProductCoverage lpc on lpc.LicHistId=lhi.lintLicHistId
                   join tblInstHist ih on ih.lintComputerNodeId = n.intNodeId and ih.Uninstalled is null and ih.lintProductId=lpc.ProductId
                where lhi.AutoAssigned = 1
	               	{(computerId.HasValue ? "and lhi.NodeId=@computerId" : string.Empty)}
                    {(licenseId.HasValue ? "and lh.intLicHistId=@licenseId" : string.Empty)}
                group by lhi.NodeId, lhi.lintLicHistId, lhi.intLicHistItemId
                having min(isnull(lpc.ProductPackId,0))>0";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<int>(query, new { computerId, licenseId }, scope.Transaction);
		}

		/// <summary>
		/// ISNULL on both sides lets a license without organization match rights rows with a null
		/// NodeId, and treats node 0 the same as null. TOP 1 keeps at most one row, and no row maps
		/// to false.
		/// </summary>
		public bool CanUserManageLicense(int licenseId, int personId)
		{
			Log.Trace("{LicenseId} {PersonId}", licenseId, personId);

			string query = @"
            select TOP 1 1 from tblLicHist LH
				INNER JOIN vLicRight_Modify LRM ON ISNULL(LRM.NodeId, 0) = ISNULL(LH.OrganizationNodeId, 0) AND LRM.PersonId = @personId
			where LH.intLicHistId = @licenseId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.QuerySingleOrDefault<bool>(query, new { licenseId, personId }, scope.Transaction);
		}

		/// <summary>
		/// Unlike CanUserManageLicense, a null nodeId matches only rights rows with a null NodeId,
		/// and node 0 matches only 0.
		/// </summary>
		public bool CanUserManageLicenseForOrganization(int? nodeId, int personId)
		{
			Log.Trace("{NodeId} {PersonId}", nodeId, personId);

			string query = $@"select TOP 1 1 from vLicRight_Modify where ((@nodeId is null and NodeId is null) or NodeId = @nodeId) and PersonId = @personId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.QuerySingleOrDefault<bool>(query, new { nodeId, personId }, scope.Transaction);
		}

		public bool UserHasRightToModifyAnyLicense(int personId)
		{
			Log.Trace("{PersonId}", personId);

			string query = @"select TOP 1 1 from vLicRight_Modify where PersonId = @personId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.QueryFirstOrDefault<bool>(query, new { personId }, scope.Transaction);
		}

		public bool CanUserReadLicense(int licenseId, int personId)
		{
			Log.Trace("{LicenseId} {PersonId}", licenseId, personId);

			// The item join can repeat the license row, but TOP 1 keeps a single row for
			// QuerySingleOrDefault.
			string query = @"select TOP 1 1 from tblLicHist LH
			left join tblLicHistItem LHI on LHI.lintLicHistId = LH.intLicHistId
			INNER JOIN vLicRight_Read LRR ON ISNULL(LRR.NodeId, 0) = ISNULL(LH.OrganizationNodeId, 0) AND LRR.PersonId = @personId
			where LH.intLicHistId = @licenseId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.QuerySingleOrDefault<bool>(query, new { licenseId, personId }, scope.Transaction);
		}

		public bool UserHasRightToReadAnyLicense(int personId)
		{
			Log.Trace("{PersonId}", personId);

			string query = @"select TOP 1 1 from vLicRight_Read where PersonId = @personId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.QueryFirstOrDefault<bool>(query, new { personId }, scope.Transaction);
		}

		public void UpdateProductCoverage(int licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(@"exec spRefreshLicProductCoverage @licenseId", new { licenseId }, scope.Transaction);
		}

		/// <summary>
		/// A downgrade row is inserted only when none exists for the pair and the product is not
		/// the license's own lintProductId; otherwise the Desc update runs, which changes nothing
		/// when the product is the main one without a downgrade row. Unlike UpdateProductCoverage,
		/// spRefreshLicProductCoverage is called here without an argument.
		/// </summary>
		public void AddOrUpdateProduct(int licenseId, int productId, string notes)
		{
			Log.Trace("{LicenseId} {ProductId} {Notes}", licenseId, productId, notes);

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(@"IF NOT EXISTS (SELECT * FROM LicDowngrade
	WHERE LicHistId = @licenseId
	AND ProductId = @productId)
AND NOT EXISTS (SELECT * FROM tblLicHist
    WHERE intLicHistId = @licenseId
    AND lintProductId = @productId)
BEGIN
	insert into LicDowngrade (LicHistId, ProductId, [Desc]) values (@licenseId, @productId, @notes)
END	ELSE
BEGIN
	UPDATE LicDowngrade Set [Desc] = @notes WHERE LicHistId = @licenseId and ProductId = @productId
END
exec spRefreshLicProductCoverage
", new { licenseId, productId, notes }, scope.Transaction);
		}

		/// <summary>
		/// Dapper.Contrib's Get returns null when no relation has this key.
		/// </summary>
		public LicHistRelation GetRelation(int relationId)
		{
			Log.Trace("{RelationId}", relationId);

			using (var scope = dbContext.GetScope())
				return scope.Connection.Get<LicHistRelation>(relationId, scope.Transaction);
		}

		/// <summary>
		/// ModifiedDate is taken on the server in UTC.
		/// </summary>
		public void AddRelation(int sourceLicenseId, int targetLicenseId, int relationId, int personId)
		{
			Log.Trace("{SourceLicenseId} {TargetLicenseId} {RelationId} {PersonId}", sourceLicenseId, targetLicenseId, relationId, personId);

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(@"INSERT INTO LicHistRelation (BeginLicHistId, EndLicHistId, LicHistRelationTypeId, ModifiedDate, ModifiedByPersonId) 
                                            VALUES(@sourceLicenseId, @targetLicenseId, @relationId, GETUTCDATE(), @personId)", new { sourceLicenseId, targetLicenseId, relationId, personId }, scope.Transaction);
		}

		/// <summary>
		/// Overwrites both ends, the type and the modification stamp; an unknown relationId updates
		/// nothing and raises no error.
		/// </summary>
		public void UpdateRelation(int relationId, int beginLicHistId, int endLicHistId, int relationTypeId, int personId)
		{
			Log.Trace("{RelationId} {BeginLicHistId} {EndLicHistId} {RelationTypeId} {PersonId}", relationId, beginLicHistId, endLicHistId, relationTypeId, personId);

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(@"UPDATE LicHistRelation SET LicHistRelationTypeId = @relationTypeId, BeginLicHistId = @beginLicHistId, EndLicHistId = @endLicHistId,
														    ModifiedDate = GETUTCDATE(), ModifiedByPersonId = @personId where id = @relationId", new { relationId, beginLicHistId, endLicHistId, relationTypeId, personId }, scope.Transaction);
		}

		public void RemoveRelation(LicHistRelation relation)
		{
			Log.Trace("");

			using (var scope = dbContext.GetScope())
				scope.Connection.Delete(relation, scope.Transaction);
		}

		/// <summary>
		/// Counts relations of the same type between the two licenses. For types with Directional 0
		/// either orientation counts, for Directional 1 only source to target: with A to B
		/// existing, B to A is a duplicate only for a non-directional type. The row with relationId
		/// is excluded so an edited relation is not counted against itself, and relations whose
		/// type row is missing match neither branch.
		/// </summary>
		public bool RelationIsDuplicit(int relationId, int sourceLicenseId, int targetLicenseId, int relationTypeId)
		{
			Log.Trace("{RelationId} {SourceLicenseId} {TargetLicenseId} {RelationTypeId}", relationId, sourceLicenseId, targetLicenseId, relationTypeId);

			using (var scope = dbContext.GetScope())
				return scope.Connection.QuerySingleOrDefault<int>(@"SELECT COUNT(*) as cnt
			                FROM( 
			                    SELECT 1 as one
			                    FROM LicHistRelation
			                    LEFT JOIN LicHistRelationType ON LicHistRelation.LicHistRelationTypeId = LicHistRelationType.id
			                    WHERE Directional = 0
			                        AND(
			                        (BeginLicHistId = @sourceLicenseId AND EndLicHistId = @targetLicenseId AND LicHistRelationTypeId = @relationTypeId)
			                        OR(BeginLicHistId = @targetLicenseId AND EndLicHistId = @sourceLicenseId AND LicHistRelationTypeId = @relationTypeId)
			                        )
			                        AND LicHistRelation.id <> isnull(@relationId, 0)
			                    UNION ALL
			                    SELECT 1
			                    FROM LicHistRelation
			                    LEFT JOIN LicHistRelationType ON LicHistRelation.LicHistRelationTypeId = LicHistRelationType.id
			                    WHERE Directional = 1
			                        AND BeginLicHistId = @sourceLicenseId AND EndLicHistId = @targetLicenseId AND LicHistRelationTypeId = @relationTypeId
			                        AND LicHistRelation.id <> isnull(@relationId, 0)
			                ) AS result", new { relationId, sourceLicenseId, targetLicenseId, relationTypeId }, scope.Transaction) > 0;
		}

		/// <summary>
		/// True when another relation of this type with OneToMany 1 already starts at the source
		/// license; the first such EndLicHistId is tested, so an end id of 0 or below reads as
		/// false.
		/// </summary>
		public bool RelationIsOneToMany(int relationId, int sourceLicenseId, int targetLicenseId, int relationTypeId)
		{
			Log.Trace("{RelationId} {SourceLicenseId} {TargetLicenseId} {RelationTypeId}", relationId, sourceLicenseId, targetLicenseId, relationTypeId);

			using (var scope = dbContext.GetScope())
				return scope.Connection.QuerySingleOrDefault<int>(@"SELECT ISNULL((SELECT TOP 1 EndLicHistId
				                FROM LicHistRelation
				                LEFT JOIN LicHistRelationType ON LicHistRelation.LicHistRelationTypeId = LicHistRelationType.id
				                WHERE OneToMany = 1 AND BeginLicHistId = @sourceLicenseId AND LicHistRelationTypeId = @relationTypeId
				                AND LicHistRelation.id <> @relationId), 0) as EndLicHistId", new { relationId, sourceLicenseId, relationTypeId }, scope.Transaction) > 0;
		}

		/// <summary>
		/// The cycle test is done wholly by fnCheckRelCyclesLicHist; any positive result means
		/// true.
		/// </summary>
		public bool RelationIsCycle(int relationId, int sourceLicenseId, int targetLicenseId, int relationTypeId)
		{
			Log.Trace("{RelationId} {SourceLicenseId} {TargetLicenseId} {RelationTypeId}", relationId, sourceLicenseId, targetLicenseId, relationTypeId);

			using (var scope = dbContext.GetScope())
				return scope.Connection.QuerySingleOrDefault<int>(@"select dbo.fnCheckRelCyclesLicHist(isnull(@relationId,0),@sourceLicenseId,@targetLicenseId,@relationTypeId) as cnt", new { relationId, sourceLicenseId, targetLicenseId, relationTypeId }, scope.Transaction) > 0;
		}

		/// <summary>
		/// Returns null when the relation type id is unknown. Missing licenses leave their names
		/// null, and RelationFullName is null when either end name is null, as + with NULL yields
		/// NULL.
		/// </summary>
		public LicenseRelationModel GetRelationNames(int beginLicHistId, int endLicHistId, int licHistRelationTypeId)
		{
			Log.Trace("{BeginLicHistId} {EndLicHistId} {LicHistRelationTypeId}", beginLicHistId, endLicHistId, licHistRelationTypeId);

			using (var scope = dbContext.GetScope())
				return scope.Connection.QuerySingleOrDefault<LicenseRelationModel>(@"SELECT BeginName BeginRelationName, EndName EndRelationName, BeginName +' - ' + EndName as RelationFullName, LH1.txtLicName BeginLicHistName, LH2.txtLicName EndLicHistName
                                FROM LicHistRelationType
                                LEFT JOIN tblLicHist LH1 ON LH1.intLicHistId = @beginLicHistId
                                LEFT JOIN tblLicHist LH2 ON LH2.intLicHistId = @endLicHistId
                                WHERE id = @licHistRelationTypeId", new { beginLicHistId, endLicHistId, licHistRelationTypeId }, scope.Transaction);
		}

		/// <summary>
		/// QuerySingleOrDefault returns null for no row and throws when the pair has more than one
		/// sharing row.
		/// </summary>
		public tblLicTrans GetSharedLicense(int productId, int objectId)
		{
			Log.Trace("{ProductId} {ObjectId}", productId, objectId);

			string query = @"select * from tblLicTrans where lintProductId = @productId and NodeId = @objectId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.QuerySingleOrDefault<tblLicTrans>(query, new { objectId, productId }, scope.Transaction);
		}

		public void Delete(int licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

			// Dependent rows go first and the license row last, each statement deleting by the
			// license id.
			string query = @"delete LicHistItemAssign where LicHistId = @licenseId
delete tblLicHistItem where lintLicHistId = @licenseId
delete LicHistCust where LicHistId = @licenseId
delete LicProductCoverage where LicHistId = @licenseId
delete tblLicHist where intLicHistId = @licenseId";

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(query, new { licenseId }, scope.Transaction);
		}

		public IEnumerable<tblLicHist> GetByProductId(int productId)
		{
			Log.Trace("{ProductId}", productId);

			string query = @"select * from tblLicHist where lintProductId = @productId";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<tblLicHist>(query, new { productId }, scope.Transaction);
		}

		public bool AutoAssignLicenseExists()
		{
			Log.Trace("");

			using (var scope = dbContext.GetScope())
				return scope.Connection.ExecuteScalar<bool>(@"select case when exists(select top 1 1 from tblLicHist where AutoAssign=1) then 1 else 0 end ", null, scope.Transaction);
		}

		/// <summary>
		/// Only id, name and AutoAssignNow are selected, so the other properties of the returned
		/// entities stay at their defaults.
		/// </summary>
		public IEnumerable<tblLicHist> GetLicensesToAssignNow()
		{
			Log.Trace("");

			string query = @"select 
                intLicHistId,
                txtLicName,
                AutoAssignNow
            from tblLicHist
            where AutoAssignNow=1";

			using (var scope = dbContext.GetScope())
				return scope.Connection.Query<tblLicHist>(query, null, scope.Transaction);
		}

		public void DisableAutoAssignNow(int licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

			using (var scope = dbContext.GetScope())
				scope.Connection.Execute(@"update tblLicHist set AutoAssignNow=0 where intLicHistId = @licenseId", new { licenseId }, scope.Transaction);
		}

		/// <summary>
		/// Looks for an item whose node's class has the AccountIsDisabled kind and whose NodeCust
		/// value equals a value of that kind with KindValueBehaviorId 1. ExecuteScalar&lt;int?&gt;
		/// yields null when no row matches, which gives false.
		/// </summary>
		public bool IsAssignedToDisabledAccount(int licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

			using (var scope = dbContext.GetScope())
				return scope.Connection.ExecuteScalar<int?>(@$"select 1
from tblLicHistItem lhi
	join tblNode n on n.intNodeId=lhi.NodeId
	join ClassKind ck on ck.ClassId=n.lintClassId
	join tblKind k on k.intKindId=ck.KindId and k.intKindCode={(int)Kinds.AccountIsDisabled}
	join NodeCust nc on nc.NodeId=lhi.NodeId
	join tblKindValue kv on kv.lintKindId=k.intKindId and kv.txtValue=nc.AccountIsDisabled and kv.KindValueBehaviorId=1
where lhi.lintLicHistId=@licenseId", new { licenseId }, scope.Transaction) != null;
		}

		/// <summary>
		/// Free and Parcel licenses never count as exceeded. A negative count or an invalid license
		/// is exceeded as soon as its items hold any units; otherwise count 5 with items summing 6
		/// gives true. The sum covers all items, node-bound or not, unlike
		/// GetAssignedLicensesCount. With no items the comparisons against NULL fall to 0, and an
		/// unknown license returns false.
		/// </summary>
		public bool IsExceeded(int licenseId)
		{
			Log.Trace("{LicenseId}", licenseId);

			using (var scope = dbContext.GetScope())
				return scope.Connection.ExecuteScalar<bool>(@$"SELECT
	CASE
		WHEN LH.LicTypeId IN ({(int)LicenseType.Free},{(int)LicenseType.Parcel}) THEN 0
		WHEN LH.LicenseCount<0 OR LH.IsValid=0 THEN CASE WHEN 0 < LA.TotalLicensesInItemsCount THEN 1 ELSE 0 END
		WHEN LH.LicenseCount < LA.TotalLicensesInItemsCount THEN 1
		ELSE 0
	END AS IsExceeded
FROM tblLicHist LH
LEFT JOIN 
	(SELECT
		lintLicHistId,
		SUM(LicensesCount) AS TotalLicensesInItemsCount
	FROM tblLicHistItem 
	WHERE lintLicHistId = @licenseId
	GROUP BY lintLicHistId
) AS LA ON LH.intLicHistId=LA.lintLicHistId
where LH.intLicHistId = @licenseId", new { licenseId }, scope.Transaction);
		}

		/// <summary>
		/// The comparison lowers both sides so case is ignored, and invalidated licenses are
		/// skipped; TOP 1 has no ORDER BY, so with several matches any one may come back.
		/// </summary>
		public async Task<tblLicHist> GetByExternalIdAsync(string externalId, CancellationToken cancellationToken)
		{
			Log.Trace("{ExternalId}", externalId);

			using (var scope = dbContext.GetScope())
				return (await scope.Connection.QueryAsync<tblLicHist>(
					new CommandDefinition(
						commandText: @"select top 1 * from tblLicHist where lower(UId)=lower(@externalId) and InvalidatedDate is null",
						parameters: new { externalId },
						transaction: scope.Transaction,
						flags: CommandFlags.Buffered,
						cancellationToken: cancellationToken
					)
				)).FirstOrDefault();
		}

		/// <summary>
		/// Matches user-type external objects whose ExternalId equals either the principal name or
		/// the id, ignoring case, so up to two distinct rows can return.
		/// </summary>
		public async Task<IEnumerable<ExternalObject>> GetExternalObjectAsync(string id, string userPrincipalName, CancellationToken cancellationToken)
		{
			Log.Trace("{UserPrincipalName}", userPrincipalName);

			using (var scope = dbContext.GetScope())
				return (await scope.Connection.QueryAsync<ExternalObject>(
					new CommandDefinition(
						commandText: $@"select *
from ExternalObject 
where ExternalObjectTypeId={(int)ExternalObjectType.User}
    and (lower(ExternalId)=lower(@userPrincipalName)
        or lower(ExternalId)=lower(@id)
    )",
						parameters: new { userPrincipalName, id },
						transaction: scope.Transaction,
						flags: CommandFlags.Buffered,
						cancellationToken: cancellationToken
					)
				));
		}

		/// <summary>
		/// Returns the identity of the new row read by the trailing scope_identity select.
		/// </summary>
		public async Task<int> CreateExternalObjectAsync(ExternalObject externalObject, CancellationToken cancellationToken)
		{
			Log.Trace("");

			using (var scope = dbContext.GetScope())
				return await scope.Connection.ExecuteScalarAsync<int>(
					new CommandDefinition(
						commandText: @"insert ExternalObject (ExternalId,ExternalObjectTypeId,Name)
values (@ExternalId,@ExternalObjectTypeId,@Name)
select scope_identity()",
						parameters: new { externalObject.ExternalId, externalObject.ExternalObjectTypeId, externalObject.Name },
						transaction: scope.Transaction,
						flags: CommandFlags.Buffered,
						cancellationToken: cancellationToken
					)
				);
		}

		/// <summary>
		/// When the license has an item with neither a node nor an external object, one row with no
		/// node and no external object is updated and the batch returns before inserting. Otherwise
		/// a new item with count 1 and AutoAssigned 0 is inserted, copying department and
		/// activation key; an unknown licenseId inserts nothing.
		/// </summary>
		public async Task AssignToExistingOrCreateNewAsync(int licenseId, int? nodeId, int? externalObjectId, CancellationToken cancellationToken)
		{
			Log.Trace("{LicenseId} {NodeId} {ExternalObjectId}", licenseId, nodeId, externalObjectId);

			using (var scope = dbContext.GetScope())
				await scope.Connection.ExecuteAsync(
					new CommandDefinition(
						commandText: @"if exists(
	select 1 
	from tblLicHistItem 
	where lintLicHistId=@licenseId
		and NodeId is null 
		and ExternalObjectId is null)
begin
	update top(1) tblLicHistItem
	set NodeId=@nodeId, ExternalObjectId=@externalObjectId
	where NodeId is null 
		and ExternalObjectId is null
	return
end

insert tblLicHistItem (lintLicHistId,NodeId,ExternalObjectId,AutoAssigned,LicensesCount,txtDepartment,ActivationKey)
select
	lh.intLicHistId,
	@nodeId,
	@externalObjectId,
	0,
	1,
	lh.txtDepartment,
	lh.txtActivationKey
from tblLicHist lh
where lh.intLicHistId=@licenseId",
						parameters: new { licenseId, nodeId, externalObjectId },
						transaction: scope.Transaction,
						flags: CommandFlags.Buffered,
						cancellationToken: cancellationToken
					)
				);
		}

		/// <summary>
		/// Deletes external objects that no license item references.
		/// </summary>
		public async Task ExternalObjectTableCleanupAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();
			await scope.Connection.ExecuteAsync(
				new CommandDefinition(
					commandText: @"delete eo
from ExternalObject eo 
	left join tblLicHistItem lhi on eo.Id=lhi.ExternalObjectId
where lhi.intLicHistItemId is null",
					parameters: null,
					transaction: scope.Transaction,
					flags: CommandFlags.Buffered,
					cancellationToken: cancellationToken
				)
			);
		}

		/// <summary>
		/// Counts valid licenses that carry a UId.
		/// </summary>
		public async Task<int> GetM365LicensesCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();
			return await scope.Connection.ExecuteScalarAsync<int>(
				command: new CommandDefinition(
					commandText: @"select count(*) from tblLicHist where IsValid=1 and [UId] is not null",
					parameters: null,
					transaction: scope.Transaction,
					flags: CommandFlags.Buffered,
					cancellationToken: cancellationToken
				)
			);
		}

		/// <summary>
		/// Counts valid licenses with a UId, other than Free and Parcel, whose items' LicensesCount
		/// sum exceeds LicenseCount, e.g. 3 units in items against a count of 2. Licenses without
		/// items drop out at the inner join.
		/// </summary>
		public async Task<int> GetM365ExceededLicensesCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();
			return await scope.Connection.ExecuteScalarAsync<int>(
				command: new CommandDefinition(
					commandText: $@"select count(*)
from (
	select
		lh.intLicHistId,
		lh.LicenseCount
	from tblLicHist lh
		join tblLicHistItem lhi on lhi.lintLicHistId=lh.intLicHistId
	where lh.LicTypeId not in ({(int)LicenseType.Free},{(int)LicenseType.Parcel})
        and lh.IsValid=1
        and lh.UId is not null
	group by lh.LicenseCount, lh.intLicHistId
	having sum(lhi.LicensesCount)>lh.LicenseCount
	) lic",
					parameters: null,
					transaction: scope.Transaction,
					flags: CommandFlags.Buffered,
					cancellationToken: cancellationToken
				)
			);
		}

		/// <summary>
		/// Uses the same disabled-account test as IsAssignedToDisabledAccount; grouping by license
		/// counts each license once however many of its items match.
		/// </summary>
		public async Task<int> GetM365LicensesAssignedToDisabledAccountsCountAsync(CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();
			return await scope.Connection.ExecuteScalarAsync<int>(
				command: new CommandDefinition(
					commandText: @$"select count(*)
from (
select
	lh.intLicHistId
from tblLicHist lh
	join tblLicHistItem i on i.lintLicHistId=lh.intLicHistId
	join tblNode n on n.intNodeId=i.NodeId
	join ClassKind ck on ck.ClassId=n.lintClassId
	join tblKind k on k.intKindId=ck.KindId and k.intKindCode={(int)Kinds.AccountIsDisabled}
	join NodeCust nc on nc.NodeId=i.NodeId
	join tblKindValue kv on kv.lintKindId=k.intKindId and kv.KindValueBehaviorId=1 and kv.txtValue=nc.AccountIsDisabled
where lh.IsValid=1
	and lh.UId is not null
group by lh.intLicHistId
	) lic",
					parameters: null,
					transaction: scope.Transaction,
					flags: CommandFlags.Buffered,
					cancellationToken: cancellationToken
				)
			);
		}

		/// <summary>
		/// Only ExternalId and Name are written; the object type stays as stored.
		/// </summary>
		public async Task UpdateExternalObjectAsync(ExternalObject externalObject, CancellationToken cancellationToken)
		{
			Log.Trace("");

			using var scope = dbContext.GetScope();
			await scope.Connection.ExecuteAsync(
				command: new CommandDefinition(
					commandText: $@"update ExternalObject
set ExternalId=@ExternalId,
    Name=@Name
where Id=@Id",
					parameters: new { externalObject.Id, externalObject.Name, externalObject.ExternalId },
					transaction: scope.Transaction,
					flags: CommandFlags.Buffered,
					cancellationToken: cancellationToken
				)
			);
		}
	}
}
