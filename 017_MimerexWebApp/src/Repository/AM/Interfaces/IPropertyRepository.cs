/*
 * Declares reading, updating and logging the removal of object property values, converting a
 * kind's stored values to date, float or nvarchar, and recalculating object names, search data and
 * property locks on imported objects after changes.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Property;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IPropertyRepository
{
    ObjectProperty Get(int objectId, int kindId, string propertyColumnName, string propertiesTable);
    void spConvertPropertiesToDate(int kindId, string name);
    void spConvertPropertiesToFloat(int kindId, string name);
    void spConvertPropertiesToNvarchar(int kindId, string name);

    bool IsPropertyFilledOnAnyObject(int propertyId, int? classId);

    void LogRemove(int objectId, int kindId, int kindDataTypeId, int personId);

    void RemoveUnify(int objectId, int kindId);

    void spUpdateNodeCust_TemplateProp(int kindId);

    void RecalcNameOrder_Type(int objectId);
    /// <summary>
    /// Update takes one value argument per type; each defaults to null, and personId is nullable
    /// too.
    /// </summary>
    void Update(int? personId, int objectId, int kindId, string valueString = null, DateTime? valueDate = null, double? valueFloat = null, int? valueInt = null);

    void RecalcObjectNameSubtree(int objectId);

    void RecalcObjectName(int objectId);

    /// <summary>
    /// RecalcObjectNameList and GetForObjects take ids as a string; RecalcObjectName and
    /// RecalcObjectNameSubtree take a single id.
    /// </summary>
    void RecalcObjectNameList(string objectIds);

    void RecalcImportedObjectsPropLocks(IEnumerable<int> objectIds, int targetClassId);

    void ChangeInheritable(ObjectProperty property, bool inheritable);
    IEnumerable<tblKind> GetForObjects(string objectIds);
    void UpdateNodeSearch(int? objectId = null, int? classId = null);

    IEnumerable<Models.NodeProperty> GetAssetPropertiesList(int id, int personId, int localeId, bool isAmAdmin);
    bool ColumnNameExists(string newName);
}
