/*
 * Reads and writes object property values and their side effects: recalculating object names,
 * updating caches after creation or value changes, copying properties between objects, logging
 * changes, checking uniqueness and required properties, and computing sequence values. Most
 * operations come in sync and async forms with the same name plus Async; the async forms take an
 * optional CancellationToken. Typed update helpers wrap the general Update, which takes one
 * nullable value per data type. Several bulk members take object ids as a single string rather
 * than a collection.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectPropertyRepository
{
    /// <summary>
    /// Returns dynamic items from one CSV DataRow, checked against unique fields keyed by name
    /// under the given import settings.
    /// </summary>
    IEnumerable<dynamic> ViolatesUniqueness(int objectId, DataRow row, string sClassName, Dictionary<string, UniqueField> uniqueFieldsDict, Mimerex.API.AM.Model.CsvImport.ImportCsvSettingsInternal settings);
    IEnumerable<object> GetFromTemplates(string props, string classes);
    /// <summary>
    /// Single-object, string-of-ids and subtree variants of the name recalculation follow one
    /// another here.
    /// </summary>
    void RecalcObjectName(int objectId);
    void RecalcObjectsName(string objectIds);
    void RecalcObjectNameSubtree(int objectId);
    void UpdateCacheAfterObjectCreated(int objectId);
    /// <summary>
    /// Async counterpart of UpdateCacheAfterObjectCreated; the token defaults, so callers may omit
    /// it.
    /// </summary>
    Task UpdateCacheAfterObjectCreatedAsync(int objectId, CancellationToken cancellationToken = default);
    void UpdateCacheForSubtree(int objectId);
    Task UpdateCacheForSubtreeAsync(int objectId, CancellationToken cancellationToken = default);
    void UpdateCacheAfterValChanged(int objectId, int propertyKindId);
    void CopyObjectProperties(int sourceObjectId, int targetObjectId);
    Task CopyObjectPropertiesAsync(int sourceObjectId, int targetObjectId, CancellationToken cancellationToken = default);
    void LogChange(Property prop, int personId);
    /// <summary>
    /// Takes a whole Property, unlike the overload below that takes ids and one nullable value per
    /// data type.
    /// </summary>
    void Update(Property prop);
    /// <summary>
    /// Vrati Id Uzivatele pokud existuje jinak null
    /// </summary>
    int? CheckUserValue(Property prop);
    /// <summary>
    /// propertiesTable names the table to read from, as a string.
    /// </summary>
    Property LoadByName(tblKind kind, int objectId, string propertiesTable);
    Task<Property> LoadByNameAsync(tblKind kind, int objectId, string propertiesTable, CancellationToken cancellationToken = default);
    /// <summary>
    /// Zjisti zda objektId nema stejnou hodnotu viz. unikatniPole
    /// </summary>
    /// <returns>Id objektu s danou hodnotou, null pokud je objektId unikatni</returns>
    int? CheckUniqueness(Property prop, int objectId);
    /// <summary>
    /// Returns property and sequence id pairs for one object, to be used with GetNextSeqValue.
    /// </summary>
    IEnumerable<ObjectPropertySeqModel> GetPropertyAndSeqIdForUpdate(int objectId);
    Task<IEnumerable<ObjectPropertySeqModel>> GetPropertyAndSeqIdForUpdateAsync(int objectId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the next sequence value as a string, not a number.
    /// </summary>
    string GetNextSeqValue(int seqId);
    Task<string> GetNextSeqValueAsync(int seqId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Aktualizuje hodnotu dle definice vlastnosti
    /// </summary>
    /// <returns>True, pokud je vlastnost povinna a nema zadnou hodnotu</returns>
    bool Update(int? personId, int objectId, int kindId, string? valueString = null, DateTime? valueDate = null, double? valueDouble = null, int? valueInt = null, bool shouldLog = true);
    /// <summary>
    /// Async form of the id-based Update; it returns the same bool.
    /// </summary>
    Task<bool> UpdateAsync(int? personId, int objectId, int kindId, string? valueString = null, DateTime? valueDate = null, double? valueDouble = null, int? valueInt = null, bool shouldLog = true, CancellationToken cancellationToken = default);
    /// <summary>
    /// The sync form takes recalculateAll while the async form takes onlyCheckValue, so the two are
    /// not drop-in replacements for each other.
    /// </summary>
    void CalculateRequiredPropertyAlert(string nodeIds, bool recalculateAll = false);
    Task CalculateRequiredPropertyAlertAsync(string nodeIds, bool onlyCheckValue = false, CancellationToken cancellationToken = default);
    bool IsRequired(Property prop);
    IEnumerable<tblKind> GetTemplatePropertiesKinds(int classId);
    IEnumerable<tblKind> GetTemplatePropertiesKindsFromObject(int objectId);
    /// <summary>
    /// Vrati hodnotu podle zadaneho typu nebo null pokud property neexistuje. Pro systemove typy vracet jen zakladni data.
    /// </summary>
    object GetByKindCode(int objectId, tblKind.KindCode kindCode);
    /// <summary>
    /// Same result shape as GetByKindCode, but keyed by an int kind id.
    /// </summary>
    object GetByKindId(int objectId, int kindId);
    IEnumerable<tblKindValue> GetPossibleValues(string query, Property prop);
    /// <summary>
    /// Writes to a column named by string and returns an int; value is typed object.
    /// </summary>
    int UpdateValue(int objectId, string propertyColumnName, object value);
    void AddUnify(int objectId, int kindId, bool inheritable);
    /// <summary>
    /// The string, date, double and int helpers each log by default, as shouldLog defaults to true;
    /// date, double and int take nullable values.
    /// </summary>
    void UpdateString(int? personId, int objectId, int kindId, string value, bool shouldLog = true);
    void UpdateDate(int? personId, int objectId, int kindId, DateTime? value, bool shouldLog = true);
    void UpdateDouble(int? personId, int objectId, int kindId, double? value, bool shouldLog = true);
    void UpdateInt(int? personId, int objectId, int kindId, int? value, bool shouldLog = true);
    Task UpdateStringAsync(int? personId, int objectId, int kindId, string value, bool shouldLog = true, CancellationToken cancellationToken = default);
    Task UpdateDateAsync(int? personId, int objectId, int kindId, DateTime? value, bool shouldLog = true, CancellationToken cancellationToken = default);
    Task UpdateDoubleAsync(int? personId, int objectId, int kindId, double? value, bool shouldLog = true, CancellationToken cancellationToken = default);
    Task UpdateIntAsync(int? personId, int objectId, int kindId, int? value, bool shouldLog = true, CancellationToken cancellationToken = default);
    void ImportUpdatePersonResponsibleForAsset(int objectId, string personResponsible);
    IEnumerable<tblKindValue> GetValueList(int kindId);
    IEnumerable<tblKindValue> GetValueListByKindCode(int kindCode);
    string GetLocalizedName(int kindId, int localeId);
    /// <summary>
    /// Returns one string per kind code for a node, in a dictionary keyed by code.
    /// </summary>
    IDictionary<tblKind.KindCode, string> GetValuesByKindCodes(int nodeId, IEnumerable<tblKind.KindCode> codes);
    void UpdateNodeCust_TemplateProp(int kindId);
    IEnumerable<Model.XmlExport.ValuatedPropertyXmlModel> GetStringifiedProperties(int nodeId, int localeId);
    void AddPropertiesToClass(int classId, IEnumerable<int> kindIds);
    void InsertInheritableProperties(int nodeId, int kindId);
    void InsertInheritedProperties(int nodeId);
    Task InsertInheritedPropertiesAsync(int nodeId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Checks a value for one kind, column and class; value is typed object.
    /// </summary>
    bool UniqueValueExists(int kindId, string columnName, int classId, object value);
    void SetRequired(int kindId, int classId);
    void SetPersonResponsibleForAssetOnUserToSelf(int nodeId);
    Task SetPersonResponsibleForAssetOnUserToSelfAsync(int nodeId, CancellationToken cancellationToken);
    /// <summary>
    /// Returns label-name and value pairs as strings for one node in the given locale.
    /// </summary>
    IEnumerable<(string LabelName, string Value)> GetObjectPropertiesValues(int nodeId, int localeId);
    IEnumerable<tblKind> GetAllTemplatePropertiesKinds();
    IEnumerable<tblKind> GetTemplatePropertiesKinds(IEnumerable<int> classIds);
    /// <summary>
    /// Loads a Property for each object in a string of ids, taking the same kind and table
    /// arguments as LoadByName.
    /// </summary>
    IEnumerable<Property> LoadByNameForObjects(Mimerex.API.Common.Model.Database.tblKind kind, string objectIds, string propertiesTable);
    /// <summary>
    /// Applies one Property's value to every object in objectIds, logging when shouldLog is true.
    /// </summary>
    void BulkUpdateProperty(Property templateProp, string objectIds, int personId, bool shouldLog);
    bool IsSomewhereRequired(int kindId);
    /// <summary>
    /// objectIds is a single string here too.
    /// </summary>
    IEnumerable<Mimerex.API.Common.Model.Database.tblKind> GetLockingPropertiesKindsFromObjects(string objectIds);
}
