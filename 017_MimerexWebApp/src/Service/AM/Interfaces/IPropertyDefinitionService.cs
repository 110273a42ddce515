/*
 * Defines properties, called kinds here. It reads them by id and locale, reports security, usage
 * and value check settings, edits rights, value checks and value lists, checks names, deletes, and
 * answers common-value queries over several nodes.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IPropertyDefinitionService
    {
        /// <summary>
        /// localeId defaults to 0 when omitted.
        /// </summary>
        tblKindLoc GetById(int kindId, int localeId = 0);
        IEnumerable<ObjectKindSecurityListItem> GetKindSecurity(int kindId);
        /// <summary>
        /// Requires a locale id, while GetKindRuleUsage and GetKindValueCheckRequiredObjects take
        /// only the kind id.
        /// </summary>
        IEnumerable<ObjectKindListItem> GetKindUsage(int kindId, int localeId);
        IEnumerable<ObjectKindListItem> GetKindRuleUsage(int kindId);
        IEnumerable<ObjectKindListItem> GetKindValueCheckRequiredObjects(int kindId);
        KindValueCheckType GetKindValueCheckSettings(int kindId);
        IEnumerable<tblKindValue> GetValueListValues(int kindId);
        IEnumerable<KindDataType> GetKindDataTypes();
        int CreateOrUpdate(PropertyDefinitionEditModel model);
        KindRight GetKindRight(int kindRightId);
        void CreateOrUpdateKindRight(KindRight model);
        void DeleteKindRights(IEnumerable<int> ids);
        void UpdateValueCheck(PropertyDefinitionValueCheckModel model);
        /// <summary>
        /// localeId defaults to 0, specificKindDataTypeId to null and isValueList to false.
        /// </summary>
        IEnumerable<object> SuggestPropertyKinds(string sample, int localeId = 0, int? specificKindDataTypeId = null, bool isValueList = false);
        void UpdateValueList(PropertyDefinitionValueListModel model);
        /// <summary>
        /// Takes the kind's own id with the name, so an edited kind can be told apart from another
        /// with that name.
        /// </summary>
        bool NameOfPropertyAlreadyExists(int kindId, string name);
        string GetBackUpName(int kindId);
        /// <summary>
        /// Returns a bool, while DeleteKindRights returns nothing.
        /// </summary>
        bool Delete(int kindId);
        /// <summary>
        /// Node ids arrive as a string here but as a List&lt;int&gt; in GetCommonPropertyValue.
        /// </summary>
        bool IsPropertyCommon(int kindId, string nodeIds);
        string GetCommonPropertyValue(int kindId, List<int> nodeIds);
        /// <summary>
        /// Turns a string value into a DateTime.
        /// </summary>
        System.DateTime InitCommonPropertyDateValue(string value);
        /// <summary>
        /// The two category members are asynchronous and take no cancellation token.
        /// </summary>
        Task<IEnumerable<string>> GetPropertyCategoriesAsync();
        Task<IEnumerable<tblKind>> GetPropertyNamesFromCategoryAsync(string category);
        bool IsPropertyUsedAsValueList(int kindId);
        bool HasValueList(int kindId);
    }
}
