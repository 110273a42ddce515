/*
 * Reads purchase-order lookup data from the node tables with Dapper. The Suggest methods feed pick
 * lists: each one keeps nodes whose dictionary class text matches a fixed label and whose name
 * contains the sample, and returns untyped rows. The Get methods load one product, one vendor, all
 * sites or the cost centers. CheckSettings reports whether required setup is in place. Each method
 * opens a scope from ConnectionScope.Get(), runs one query on the scope's connection and
 * transaction, and disposes the scope when it returns.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Dapper;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.SD
{
    public class PurchaseOrderRepository : IPurchaseOrderRepository
    {
        /// <summary>
        /// Returns products linked to parentId through tblNodeParent, with their parent node's name
        /// as Category and a constant Quantity of 1 for a new order line. The inner join to nPar
        /// drops products that have no parent node. The left join to NodeCust keeps products that
        /// have no custom row, with Price and PartNumber null. Dapper buffers by default, so rows
        /// are read before the scope is disposed.
        /// </summary>
        public IEnumerable<object> SuggestProduct(string sample, int parentId)
        {
            string query = @"
                SELECT  
                    n.intNodeId AS Id,
                    n.txtName AS Name,
                    nPar.txtName AS Category,
                    n.lintIconId AS IconId,
                    1 as Quantity,
                    nc.[Price] as Price,
                    nc.[PartNumber] as PartNumber
                FROM tblNode n
                join tblNode nPar on nPar.intNodeId = n.lintParentId
                join tblNodeParent p on p.lintNodeId = n.intNodeId and p.lintParentNodeId = @parentId
                join tblDict d on d.lintClassId = n.lintClassId and d.txtText = 'Purchase order - product'
                left join NodeCust nc on nc.NodeId = n.intNodeId                     
                where ((n.txtName) LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
                order by n.txtName";

            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.Query(query, new { sample, parentId }, scope.Transaction);
        }

        /// <summary>
        /// Works like SuggestProduct, but for nodes of the category class under parentId, and
        /// returns only Id, Name and IconId.
        /// </summary>
        public IEnumerable<object> SuggestCategory(string sample, int parentId)
        {
            string query = @"
                SELECT  
                    n.intNodeId AS Id,
                    n.txtName AS Name,
                    n.lintIconId AS IconId
                FROM tblNode n
                join tblNodeParent p on p.lintNodeId = n.intNodeId and p.lintParentNodeId = @parentId
                join tblDict d on d.lintClassId = n.lintClassId and d.txtText = 'Purchase order - category'                    
                where ((n.txtName) LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
                order by n.txtName";

            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.Query(query, new { sample, parentId }, scope.Transaction);
        }

        /// <summary>
        /// Returns active vendor nodes with address and contact fields from NodeCust; these are
        /// null where no custom row exists. Unlike the other Suggest methods, there is no parent
        /// filter and no ORDER BY, so row order is not fixed.
        /// </summary>
        public IEnumerable<object> SuggestVendor(string sample)
        {
            string query = @"
                SELECT  
                    n.intNodeId AS Id,
                    n.txtName AS Name,
                    n.lintIconId AS IconId,
	                nc.[Street] Street,
	                nc.[City] City,
	                nc.[StateOrProvince] [State],
	                nc.[Country] Country,
                    nc.[Phone] Phone,
                    nc.[Email] Email,
                    nc.[Website] Web,
                    nc.[Currency] Currency
                FROM tblNode n
                join tblDict d on d.lintClassId = n.lintClassId and d.txtText = 'Purchase order - vendor'  
				left join NodeCust nc on nc.NodeId = n.intNodeId
                where n.IsActive = 1 and ((n.txtName) LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')";

            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.Query(query, new { sample }, scope.Transaction);
        }
        /// <summary>
        /// Loads one node by id with its parent's name and its price fields, mapped to
        /// PurchaseOrderProductViewModel. The class is not checked. The result is null if the id is
        /// missing or the node has no parent row, because of the inner join.
        /// </summary>
        public PurchaseOrderProductViewModel GetProductData(int productId)
        {
            string query = @"
                SELECT  
                    n.intNodeId AS Id,
                    n.txtName AS Name,
                    nPar.txtName AS Category,
                    nc.[Price] as Price,
                    nc.[PartNumber] as PartNumber
                FROM tblNode n
                join tblNode nPar on nPar.intNodeId = n.lintParentId
				left join NodeCust nc on nc.NodeId = n.intNodeId                       
                where n.intNodeId = @productId";

            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.QueryFirstOrDefault<PurchaseOrderProductViewModel>(query, new { productId }, scope.Transaction);
        }
        /// <summary>
        /// Loads one node by id with vendor address and contact fields. The class is not checked,
        /// and the result is null when no node has that id.
        /// </summary>
        public PurchaseOrderVendorViewModel GetVendorData(int vendorId)
        {
            string query = @"
                SELECT  
                    n.intNodeId AS Id,
                    n.txtName AS Name,
                    n.lintIconId AS IconId,
	                nc.[Street] Street,
	                nc.[City] City,
	                nc.[StateOrProvince] [State],
	                nc.[Country] Country,
                    nc.[Phone] Phone,
                    nc.[Email] Email,
                    nc.[Website] Web,
                    nc.[Currency] Currency
                FROM tblNode n    
                left join NodeCust nc on nc.NodeId = n.intNodeId
                where n.intNodeId = @vendorId";

            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.QueryFirstOrDefault<PurchaseOrderVendorViewModel>(query, new { vendorId }, scope.Transaction);
        }
        /// <summary>
        /// Returns active nodes of class id 38, ordered by name. Main is 1 when NodeCust.Main holds
        /// any non-null value. LogoId is the highest tDocument id attached to the node, or null if
        /// the node has none.
        /// </summary>
        public IEnumerable<PurchaseOrderSiteViewModel> GetSitesData()
        {
            string query = @"
                SELECT  
                    n.intNodeId AS Id,
                    n.txtName AS [Name],
	                nc.[Street] Street,
	                nc.[City] City,
	                nc.[StateOrProvince] [State],
	                nc.[Country] Country,
	                case when nc.[Main] is not null then 1 else 0 end Main,
	                doc.iDocumentId LogoId,
                    nc.[Currency] Currency
                FROM tblNode n   
				left join NodeCust nc on nc.NodeId = n.intNodeId
                left join (
	                select NodeId, max(iDocumentId) as iDocumentId
                    from tDocument
                    group by NodeId
                ) doc on doc.NodeId = n.intNodeId 
                where n.IsActive = 1 and n.lintClassId = 38
                order by [Name] asc";

            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.Query<PurchaseOrderSiteViewModel>(query, null, scope.Transaction);
        }

        /// <summary>
        /// Maps the rows into PurchaseOrderSiteViewModel, but only Id and Name are selected, so the
        /// other properties keep their default values. The result is exposed as plain objects.
        /// </summary>
        public IEnumerable<object> GetCostCenters()
        {
            string query = @"
                SELECT  
                    n.intNodeId AS Id,
                    n.txtName AS [Name]
                FROM tblNode n   
                join tblDict d on d.lintClassId = n.lintClassId and d.txtText = 'Cost center' 
                where n.IsActive = 1
                order by [Name] asc";

            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.Query<PurchaseOrderSiteViewModel>(query, null, scope.Transaction);
        }


        /// <summary>
        /// Returns one row per check, each with Name and Correct (1 or 0). The checks are: the
        /// PurchaseOrderDataJson column exists in tColumn, at least one active vendor exists, and
        /// at least one active Site-class node exists. The names differ, so UNION keeps all three
        /// rows, but with no ORDER BY their order is not fixed.
        /// </summary>
        public IEnumerable<PurchaseOrderSettingsModel> CheckSettings()
        {
            string query = @"
                SELECT 
                    'PurchaseOrderDataJson custom field' AS [Name], 
                    CASE WHEN EXISTS (SELECT 1 FROM tColumn WHERE sColumn = 'PurchaseOrderDataJson') THEN 1 ELSE 0 END AS [Correct]

                union

                SELECT 
                    'Vendor exists' AS [Name], 
                    CASE WHEN EXISTS (
                                SELECT  
					                top 1 1
                                FROM tblNode n
                                join tblDict d on d.lintClassId = n.lintClassId and d.txtText = 'Purchase order - vendor'  
                                where n.IsActive = 1) 
                        THEN 1 ELSE 0 END AS [Correct]

                union

                SELECT 
                    'Site exists' AS [Name], 
                    CASE WHEN EXISTS (
                                SELECT  
					                top 1 1
                                FROM tblNode n
                                join tblDict d on d.lintClassId = n.lintClassId and d.txtText = 'Site'  
                                where n.IsActive = 1) 
                        THEN 1 ELSE 0 END AS [Correct]
                ";

            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.Query<PurchaseOrderSettingsModel>(query, null, scope.Transaction);
        }
    }
}
