/*
 * Declares reads and writes of object property values and property kinds, keyed by object id
 * together with a kind code, a kind id or a kind record. Writers take flags for history, audit
 * trail, cache update and required-property alerts, and bulk writers apply one value to many
 * object ids. The interface is partial, and the rest of its members are declared beside
 * ObjectPropertyService's value and right methods.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces;

/// <summary>
/// Property values of asset objects (tblProperty, cached in NodeCust) and the property kinds
/// (tblKind) they belong to.
/// </summary>
public partial interface IObjectPropertyService
{
    tblKind GetDefinition(tblKind.KindCode kindCode);
    int Create(tblKind kind);
    Property LoadByName(tblKind kind, int objectId);
    /// <summary>
    /// saveHistory defaults to on and saveAuditTrail to off, which is the reverse of UpdateValues,
    /// whose audit flag defaults to on.
    /// </summary>
    void UpdateValue(int objectId, tblKind.KindCode kindCode, object? value, bool saveHistory = true, bool saveAuditTrail = false);
    void UpdateValueAutoAction(int objectId, int kindId, int? personId, object? value, AssetAutoAction.AutoActionTypes autoActionTypes, bool updateCache = true, bool calculateRequiredPropAlert = false);
    /// <summary>
    /// The async form takes withOtherActions and isFromCreationProcess in place of the sync form's
    /// updateCache and calculateRequiredPropAlert flags.
    /// </summary>
    Task UpdateValueAutoActionAsync(int objectId, int kindId, int? personId, object? value, AssetAutoAction.AutoActionTypes autoActionTypes, bool withOtherActions = true, bool isFromCreationProcess = false, CancellationToken cancellationToken = default);
    /// <summary>
    /// BulkUpdate calls this after filtering the ids, always with updateOnlyIfExists false.
    /// </summary>
    void BulkUpdateProperty(int personId, IEnumerable<int> objectIds, int kindId, object? value, bool raiseError = false, bool updateOnlyIfExists = false);
    void UpdateForImportCsv(int objectId, int personId, IEnumerable<Property> properties);
    IEnumerable<Property> GetDefferedUserTypeProperties(int objectId, int personId, IEnumerable<Property> properties);
    void ImportDeferredUserProperties(IEnumerable<Property> properties, int personId);
    IEnumerable<tblKindValue> GetValueList(int kindId, int kindCode);
    bool TemplateContains(int classId, tblKind.KindCode kindCode);
    IDictionary<tblKind.KindCode, string> GetValuesByKindCodes(int objectId, IEnumerable<tblKind.KindCode> kindCodes);
    IEnumerable<ResponsibleUserModel> GetResponsibleUsers(IEnumerable<int> objectIds);
    void CheckForAssignedAndReturnedAsset(IEnumerable<ResponsibleUserModel> previousUsers, int personId);
    void CalculateRequiredPropertyAlert(string objectIds);
    IEnumerable<tblKind> GetAllTemplateProperties();
    IEnumerable<tblKind> GetTemplateProperties(int classId);
    IEnumerable<tblKind> GetTemplateProperties(IEnumerable<int> classIds);
}
