/*
 * Reads, adds, edits and removes a property on an object by object and kind id, and lists
 * properties for one or several objects.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Property;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IPropertyService
    {
        /// <summary>
        /// Overload of Get(int, int) that also names a property column.
        /// </summary>
        ObjectProperty Get(int objectId, int kindId, string propertyColumnName);
        /// <summary>
        /// forceRemove is required, so each caller picks the behaviour.
        /// </summary>
        void Remove(int objectId, int kindId, bool forceRemove);
        /// <summary>
        /// Add takes the same five parameters, with the value typed as object.
        /// </summary>
        void Edit(int objectId, int kindId, object value, bool inheritable, bool mandatory);
        void Add(int objectId, int kindId, object value, bool inheritable, bool mandatory);
        bool IsMandatoryOnObject(int kindId, int objectId);
        ObjectProperty Get(int objectId, int kindId);
        /// <summary>
        /// Object ids arrive as one string, as in GetCommonProperties and GetDistinctProperties.
        /// </summary>
        IEnumerable<tblKind> GetObjectProperties(string objectIds);
        IEnumerable<NodeProperty> GetAssetPropertiesList(int id, int personId, int localeId, bool isAmAdmin);
        IEnumerable<object> GetCommonProperties(string objectIds, string query, int localeId = 0);
        /// <summary>
        /// Like GetCommonProperties, but it also takes kind ids to exclude. localeId defaults to 0
        /// in both.
        /// </summary>
        IEnumerable<object> GetDistinctProperties(string objectIds, string query, IEnumerable<int> excludeKindIds, int localeId = 0);
    }
}
