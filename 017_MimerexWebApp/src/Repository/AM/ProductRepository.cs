/*
 * Reads and writes product data for suggestion lists, product details, activation keys, package
 * counts and the file and registry rules tied to products, using Dapper over SQL Server. Every
 * data method takes its connection and current transaction from ConnectionScope.Get and disposes
 * the scope when the method returns, so all of them share whatever scope the caller has opened.
 * Suggestion queries build their SQL by string interpolation, stop at 50 rows and order shorter
 * names first. The helpers pack dotted version strings into pairs of ints and unpack them again.
 */
using System.Text;
using Mimerex.API.Common.Model.Database;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.Product;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Extensions.Configuration;


namespace Mimerex.WebApp.Repository.AM
{
    public class ProductRepository : IProductRepository
    {
        /// <summary>
        /// Takes products that appear in license history (tblLicHist) or in license downgrades.
        /// With useRights, the inner join keeps only nodes the current person may read, comparing
        /// node ids with null treated as 0 so licenses without a node match rights rows without a
        /// node. The personId parameter is sent even when the join is left out.
        /// </summary>
        public IEnumerable<tblProduct> GetProductInLicensesSuggestion(string suggest, bool useRights)
        {
            var sql = $@"
                select distinct top 50
                    tP.FullName,
                    tP.intProductId, 
                    tP.bolValid,
                    LEN(tP.FullName) as TextLength
                from (
                    select distinct lintProductId ProductId, OrganizationNodeId , 1 topa from tblLicHist
                        union 
                    select distinct ProductId, LH.OrganizationNodeId, 0 topa  from LicDowngrade LD
                        left join tblLicHist LH on LH.intLicHistId = LD.LicHistId
                    ) P
                    left join tblProduct tP on tP.intProductId = P.ProductId
                    {(useRights ?
                        @"INNER JOIN vLicRight_Read LRR ON ISNULL(LRR.NodeId, 0) = ISNULL(P.OrganizationNodeId, 0) AND LRR.PersonId = @personId" : "")}
                where 1=1 {StringLib.LikeFilterWoDiacritics("FullName", suggest)}
                order by TextLength, tP.FullName";

            using ScopeInfo info = ConnectionScope.Get();
            // Dapper buffers Query results by default, so rows are read before the scope is
            // disposed.
            return info.Connection.Query<tblProduct>(sql, new { personId = PersonPrincipal.CurrentPersonId }, info.Transaction);
        }

        /// <summary>
        /// Lists valid products, and with onlyCertified only those whose txtCertifiedBy is set; the
        /// name filter text comes from StringLib.LikeFilterWoDiacritics and is appended to the
        /// where clause.
        /// </summary>
        public IEnumerable<tblProduct> GetProductInInstallationSuggestion(string suggest, bool onlyCertified = false)
        {
            var sql = $@"select top 50
                    p.*
                from tblProduct p
                where {(onlyCertified ? "txtCertifiedBy is not null and" : "")} p.bolValid = 1 {StringLib.LikeFilterWoDiacritics("FullName", suggest)}
                order by LEN(p.FullName), p.FullName";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.Query<tblProduct>(sql, null, info.Transaction);
        }

        /// <summary>
        /// Both license views are left joined and then required to be null, so a detected key is
        /// returned only for a product and computer pair that has no license row in either view.
        /// Returns null when no such row exists.
        /// </summary>
        public string GetDetectedActivationKey(int productId, int computerId)
        {
            string sql = @"select 
                                ipc.txtDetCDKey DetectedAK
                            from vSwInst_ProductComputer ipc
                                left join vSwLic_ProductComputer lpc on lpc.lintProductId=ipc.lintProductId and lpc.NodeId=ipc.lintComputerNodeId
                                left join vSwLic_UserComputer luc on luc.ProductId=ipc.lintProductId and luc.ComputerId=ipc.lintComputerNodeId
                            where ipc.lintProductId = @productId 
                                and ipc.lintComputerNodeId = @computerId
                                and lpc.intLicHistId is null
                                and luc.LicHistId is null";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.QueryFirstOrDefault<string>(sql, new { productId, computerId }, info.Transaction);
        }

        /// <summary>
        /// The {1} placeholder inserts a literal 1, so OperatingSystem is 1 only for products in
        /// category 1. Because tblDict is inner joined, a product with no dictionary row for its
        /// product type gives null, the same result as an unknown id.
        /// </summary>
        public ProductModel GetViewModelById(int productId)
        {
            string sqlCompletion = $@"
select 
 P.intProductId Id,
 P.FullName Name,
 CASE WHEN P.txtCertifiedBy IS NULL THEN 0 ELSE 1 END AS Certified, 
 P.nPrice PricePerUnit,
 P.bolValid Valid,
 L.sLocale Language,
 P.txtDescription Description,
 C.txtName Publisher,
 PS.ProductState Status,
 P.ProductStateId StatusId,
 CASE WHEN P.lintProductCategoryId = {1} THEN 1 ELSE 0 END AS OperatingSystem,
 ST.Name Audit,
 D.txtText Licensing
from 
tblProduct P
left join tLocale L on L.iLocaleId = P.lintLangId 
left join tblCompany C on C.intCompanyId = P.lintProducerCompanyId
left join ProductState PS on PS.id = P.ProductStateId
left join SamType ST on ST.id = P.SamTypeId
join tblDict D on D.lintProductTypeId=P.lintProductTypeId
where P.intProductId = @productId";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.QueryFirstOrDefault<ProductModel>(sqlCompletion, new { productId }, info.Transaction);
        }

        /// <summary>
        /// A null publisherId does not drop the publisher filter; it matches only products that
        /// have no producer company.
        /// </summary>
        public IEnumerable<object> SuggestProductName(string query, int? publisherId)
        {
            string sql = $@"select DISTINCT top 50
                    p.txtName Name
                from tblProduct p
                    where p.bolValid = 1 
                    {StringLib.LikeFilterWoDiacritics("txtName", query)} and {(publisherId.HasValue ? $"lintProducerCompanyId = @publisherId" : $"lintProducerCompanyId is null")}";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.Query<object>(sql, new { publisherId }, info.Transaction);
        }

        public IEnumerable<object> SuggestProductProperty(string query, string fieldName, string productName)
        {
            // The field name becomes a bracketed SQL Server identifier with each ] doubled, e.g.
            // "Ver]x" becomes [Ver]]x]; a null name becomes [].
            string column = "[" + (fieldName ?? string.Empty).Replace("]", "]]") + "]";
            // The product name is matched with LIKE and no added wildcards, so only wildcards
            // inside productName widen it. The query value matches anywhere in the column without
            // regard to case or accents, and a null or empty query matches every non-null value.
            string sql = $@"SELECT DISTINCT {column} Name FROM tblProduct WHERE txtName LIKE N''+ @productName + '' AND NOT({column} IS NULL) and ({column} LIKE N'%' + @query + N'%' COLLATE Latin1_General_CI_AI OR @query IS NULL OR @query = '')  ORDER BY {column}";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.Query<object>(sql, new { query, fieldName, productName }, info.Transaction);
        }

        /// <summary>
        /// Counts the valid component rows whose pack id is the given product; returns 0 when the
        /// product has none.
        /// </summary>
        public async Task<int> GetProductPackageComponentsCountAsync(int productId, CancellationToken cancellationToken = default)
        {
            string sql = @"select count(lintProductId) from tblProductPack where lintProductPackId = @productId and bolValid = 1";
            using ScopeInfo info = ConnectionScope.Get();
            CommandDefinition cd = new(sql, new { productId }, info.Transaction, cancellationToken: cancellationToken);
            return await info.Connection.QueryFirstOrDefaultAsync<int>(cd);
        }

        /// <summary>
        /// A product counts as custom when txtCertifiedBy is null. Dapper expands the list into the
        /// IN clause, and the method returns false when no row comes back.
        /// </summary>
        public bool IsAnyProductCustom(List<int> list)
        {
            string sql = @"select TOP 1 1 from tblProduct where txtCertifiedBy is null and intProductId in @list";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.QueryFirstOrDefault<bool>(sql, new { list }, info.Transaction);
        }

        /// <summary>
        /// RuleIds carries an F_ prefix so file rule ids stay apart from registry rule ids (R_).
        /// Each Hi version column maps to a To property and each Lo column to a From property.
        /// </summary>
        public ProductEditRuleViewModel GetProductFileRule(int ruleId)
        {
            string sql = @"
select
'F_' + CAST (intFileImageId AS VARCHAR(16)) RuleIds,
'File' RuleType, 
lintProductId ProductId,
txtProductName ProductName, 
txtCompanyName Vendor,
txtProductVersion ProductVersion,
txtOriginalFilename OriginalFileName, 
txtName [FileName],
txtExt FileExtension,
intSize FileSize,
txtComments Comments,
txtFileVersion FileVersion,
txtFileDescription FileDescription,
intFileVersionLSHi FileVersionToLS,
intFileVersionLSLo FileVersionFromLS,
intFileVersionMSHi FileVersionToMS,
intFileVersionMSLo FileVersionFromMS,
intProductVersionLSHi ProductVersionToLS,
intProductVersionLSLo ProductVersionFromLS,
intProductVersionMSHi ProductVersionToMS,
intProductVersionMSLo ProductVersionFromMS
from tblFileImage where intFileImageId = @ruleId
";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.QueryFirstOrDefault<ProductEditRuleViewModel>(sql, new { ruleId }, info.Transaction);
        }

        /// <summary>
        /// Registry rules fill only the name, path, version and vendor fields of the shared view
        /// model; the file fields stay at their defaults.
        /// </summary>
        public ProductEditRuleViewModel GetProductRegistryRule(int ruleId)
        {
            string sql = @"
select 
'R_' + CAST (intRegImageId AS VARCHAR(16)) RuleIds,
'Registry' RuleType, 
lintProductId ProductId,
txtDisplayName ProductName, 
txtPath [Path], 
txtDisplayVersion ProductVersion, 
txtPublisher Vendor
from tblRegImage where intRegImageId = @ruleId
";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.QueryFirstOrDefault<ProductEditRuleViewModel>(sql, new { ruleId }, info.Transaction);
        }

        /// <summary>
        /// Counts file rules whose txtCertifiedBy is null, the same custom test as
        /// IsAnyProductCustom.
        /// </summary>
        public int GetCustomFileRulesCount()
        {
            string sql = @"SELECT COUNT(intFileImageId) FROM tblFileImage WHERE txtCertifiedBy IS NULL";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.QueryFirstOrDefault<int>(sql, null, info.Transaction);
        }

        public int GetCustomRegRulesCount()
        {
            string sql = @"SELECT COUNT(intRegImageId) FROM tblRegImage WHERE txtCertifiedBy IS NULL";

            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.QueryFirstOrDefault<int>(sql, null, info.Transaction);
        }

        /// <summary>
        /// Dapper.Contrib builds the insert from the mapping of tblFileImage; the update below uses
        /// the same mapping to find the row by its key.
        /// </summary>
        public void CreateProductFileRule(tblFileImage dbModel)
        {
            using ScopeInfo info = ConnectionScope.Get();
            info.Connection.Insert(dbModel, info.Transaction);
        }

        public void UpdateProductFileRule(tblFileImage dbModel)
        {
            using ScopeInfo info = ConnectionScope.Get();
            info.Connection.Update(dbModel, info.Transaction);
        }

        /// <summary>
        /// The int argument is written into bolValid unchanged, so callers pass 0 or 1.
        /// </summary>
        public void ChangeFileRuleEnabled(int ruleId, int isValid)
        {
            string sql = $@"
                        UPDATE tblFileImage SET bolValid = @isValid WHERE intFileImageId = @ruleId";

            using ScopeInfo info = ConnectionScope.Get();
            info.Connection.Execute(sql, new { isValid, ruleId }, info.Transaction);
        }

        public void DeleteProductFileRule(int ruleId)
        {
            string sql = $@"
                    DELETE FROM tblFileImage WHERE intFileImageId = @ruleId";

            using ScopeInfo info = ConnectionScope.Get();
            info.Connection.Execute(sql, new { ruleId }, info.Transaction);
        }

        /// <summary>
        /// Same Dapper.Contrib insert and update pattern as the file rules, against tblRegImage.
        /// </summary>
        public void CreateProductRegistryRule(tblRegImage dbModel)
        {
            using ScopeInfo info = ConnectionScope.Get();
            info.Connection.Insert(dbModel, info.Transaction);
        }

        public void UpdateProductRegistryRule(tblRegImage dbModel)
        {
            using ScopeInfo info = ConnectionScope.Get();
            info.Connection.Update(dbModel, info.Transaction);
        }

        /// <summary>
        /// Same as ChangeFileRuleEnabled, for registry rules.
        /// </summary>
        public void ChangeRegistryRuleEnabled(int ruleId, int isValid)
        {
            string sql = $@"
                    UPDATE tblRegImage SET bolValid = @isValid WHERE intRegImageId = @ruleId";

            using ScopeInfo info = ConnectionScope.Get();
            info.Connection.Execute(sql, new { isValid, ruleId }, info.Transaction);
        }

        public void DeleteProductRegistryRule(int ruleId)
        {
            string sql = $@"
                    DELETE FROM tblRegImage WHERE intRegImageId = @ruleId";

            using ScopeInfo info = ConnectionScope.Get();
            info.Connection.Execute(sql, new { ruleId }, info.Transaction);
        }

        #region helpers
        /// <summary>
        /// Splits a 64-bit value into four 16-bit groups, highest first, keeping the low 15 bits of
        /// each group through the short.MaxValue mask. Example:
        /// (1&lt;&lt;48)|(2&lt;&lt;32)|(3&lt;&lt;16)|4 gives (1,2,3,4). Returns null for null
        /// input.
        /// </summary>
        public (short, short, short, short)? GetVersionNumbers(long? ver)
        {
            if (!ver.HasValue) return null;
            short fullFieldVal = short.MaxValue;
            short seg1 = (short)((ver >> 48) & fullFieldVal);
            short seg2 = (short)((ver >> 32) & fullFieldVal);
            short seg3 = (short)((ver >> 16) & fullFieldVal);
            short seg4 = (short)(ver & fullFieldVal);
            return (seg1, seg2, seg3, seg4);
        }

        /// <summary>
        /// Reverses GetVersionInts: lo holds segments 1 and 2 and hi holds segments 3 and 4, each
        /// as value&lt;&lt;16 plus the lower part.
        /// </summary>
        public string GetVersionString((int? lo, int? hi) ver, bool isLo)
        {
            // Filler segments are 0 for a lower bound and 32767 for an upper bound; trailing
            // segments equal to the filler are dropped.
            int fullField = isLo ? 0 : short.MaxValue;
            StringBuilder sb = new StringBuilder();
            int? seg1 = ver.lo >> 16;
            int? seg2 = ver.lo & short.MaxValue;
            int? seg3 = ver.hi >> 16;
            int? seg4 = ver.hi & short.MaxValue;
            // Trimming runs from segment 4 back to segment 1 and stops at the first segment that
            // is kept. Example: lo=65536, hi=0, isLo true gives segments 1,0,0,0 and returns "1".
            // Null halves stay null, because null never equals the filler.
            if (seg4 == fullField)
                seg4 = null;
            if (seg3 == fullField && seg4 is null)
                seg3 = null;
            if (seg2 == fullField && seg3 is null && seg4 is null)
                seg2 = null;
            if (seg1 == fullField && seg2 is null && seg3 is null && seg4 is null)
                seg1 = null;
            // Segments are printed only while each one before them is present, so an empty result
            // means segment 1 was dropped or null.
            if (seg1 is not null)
            {
                sb.Append(seg1);
                if (seg2 is not null)
                {
                    sb.Append('.');
                    sb.Append(seg2);
                    if (seg3 is not null)
                    {
                        sb.Append('.');
                        sb.Append(seg3);
                        if (seg4 is not null)
                        {
                            sb.Append('.');
                            sb.Append(seg4);
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses up to four dot-separated integers and stops at the first part that does not
        /// parse, so "3.x.5" keeps only 3.
        /// </summary>
        public (int? lo, int? hi) GetVersionInts(string ver, bool isLo)
        {
            int fullField = isLo ? 0 : short.MaxValue;
            string[] split = (ver ?? string.Empty).Split(".");
            int? seg1 = null, seg2 = null, seg3 = null, seg4 = null;
            if (split.Length > 0 && int.TryParse(split[0], out int val))
            {
                seg1 = val;
                if (split.Length > 1 && int.TryParse(split[1], out val))
                {
                    seg2 = val;
                    if (split.Length > 2 && int.TryParse(split[2], out val))
                    {
                        seg3 = val;
                        if (split.Length > 3 && int.TryParse(split[3], out val))
                        {
                            seg4 = val;
                        }
                    }
                }
            }
            // A missing partner in each half is set to the filler. Example: "2" as an upper bound
            // gives seg2=32767, lo=2*65536+32767=163839 and hi=null, and GetVersionString turns
            // that back into "2".
            if (seg2 is null && seg1 is not null)
                seg2 = fullField;
            if (seg4 is null && seg3 is not null)
                seg4 = fullField;
            // Lifted int? arithmetic makes lo null when seg1 is null and hi null when seg3 is
            // null.
            int? lo = (seg1 << 16) + seg2;
            int? hi = (seg3 << 16) + seg4;
            return (lo, hi);
        }
        #endregion helpers

        /// <summary>
        /// DISTINCT merges products that share the same status values, so the list can be shorter
        /// than productIds and does not follow their order.
        /// </summary>
        public List<ProductStatusModel> GetStatusMultiple(List<int> productIds)
        {
            string sql = @"select distinct ProductStateId Status, SupportedVersion ApprovedVersion, ProductRejectedFrom WillBeRetiredDate  from tblProduct where intProductId in @productIds";
            using ScopeInfo info = ConnectionScope.Get();
            return info.Connection.Query<ProductStatusModel>(sql, new { productIds }, info.Transaction)?.AsList();
        }
    }
}
