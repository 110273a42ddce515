/*
 * Data-access contract for property kinds, with localized reads that take a locale id. It covers
 * create, update and delete, and checks that a name or order is not already used by another kind.
 * It also covers usage lookups across objects, rules, security and value lists, and queries that
 * gather the properties shared by, or differing among, several nodes.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.MimerexModule;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Admin.PropertyDefinitions;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IKindRepository
    {
        tblKindLoc GetById(int kindId, int localeId);
        IEnumerable<ObjectKindSecurityListItem> GetKindSecurity(int kindId);
        IEnumerable<ObjectKindListItem> GetKindUsage(int kindId, int localeId);
        IEnumerable<ObjectKindListItem> GetKindRuleUsage(int kindId, IEnumerable<ModuleId> modules);
        IEnumerable<KindDataType> GetKindDataTypes();
        void Create(tblKind dbModel);
        void Update(tblKind dbModel);
        void MarkLocalizationNeedsUpdate(int kindId);
        void UpdateRequiredValueType(int kindId, bool allRequired);
        IEnumerable<object> SuggestPropertyKinds(string sample, int localeId, int? specificKindDataTypeId, bool isValueList);
        bool NameAlreadyExist(int kindId, string name);
        bool KindWithThisOrderAlreadyExist(int kindId, int? order);
        void UpdateOrderFromOrderUp(int? orderFrom);
        string GetBackUpName(int kindId);
        void Delete(int kindId);
        bool IsUsedAsValueListInAnotherKind(int kindId);
        bool IsMandatoryOnObject(int kindId, int objectId);
        void AddNodeCustColumn(int kindId);
        /// <summary>
        /// Node ids are passed as one string here, and the table to read from is named by
        /// propertiesTable, also a string.
        /// </summary>
        IEnumerable<object> GetCommonProperties(string nodeIds, string query, int localeId, string propertiesTable);
        IEnumerable<object> GetDistinctProperties(string nodeIds, string query, IEnumerable<int> excludeKindIds, int localeId, string propertiesTable);
        bool IsPropertyCommon(int kindId, string nodeIds);
        /// <summary>
        /// Unlike IsPropertyCommon, which takes node ids as a string, this member takes them as a
        /// List&lt;int&gt;.
        /// </summary>
        string GetCommonPropertyValue(int kindId, List<int> nodeIds);
        bool IsPropertyUsedAsValueList(int kindId);
        Task<IEnumerable<string>> GetCategoriesAsync();
        Task<IEnumerable<tblKind>> GetPropertiesByCategoryAsync(string category);
        bool HasValueList(int kindId);
    }
}
