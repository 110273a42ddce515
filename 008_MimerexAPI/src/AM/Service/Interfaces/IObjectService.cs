using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.Context.DB;
using Microsoft.Data.SqlClient;
using NLog;
using tblNode = Mimerex.API.Common.Model.Database.tblNode;
using ClassCode = Mimerex.API.Common.Model.Database.tblClass.ClassCode;
using KindCode = Mimerex.API.Common.Model.Database.tblKind.KindCode;
using RoleBehaviorId = Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId;
using ModuleId = Mimerex.Global.ModuleInfo.ModuleId;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IObjectService
{
    int Create(int objectClass, string name, int? parentObjectId, int? creatorPersonId, bool validateParams = true, bool skipGenerateFromSequence = false, int? computerSetId = null, DateTime? created = null);

    int Create(int personId, int templateObjectId, int? parentObjectId = null, IEnumerable<int> excludeGeneratingPropertyKindIds = null, bool isSample = false);

    int Copy(int personId, int templateObjectId, int parentObjectId);

    void GeneratePropertyValuesFromIdSeq(int personId, int objectId, IEnumerable<int> excludePropertyKindIds = null, bool calculateRequiredPropAlert = false, int objectSetId = 0);

    void EmptyRecycleBin(int personId, bool forceCheck = false, IEnumerable<int> excludeIds = null, bool rulesConfirmed = false);

    tblNode GetSpecial(ObjectClass.Code objectClassCode);

    Task<tblNode> GetSpecialAsync(ObjectClass.Code objectClassCode, CancellationToken cancellationToken);

    tblNode GetById(int personId, int objectId);

    IEnumerable<int> GetNodePath(int personId, int objectId);

    int FindOrCreateImportedObjectsFolder(ObjectClass.ImportedObjectsFolderType folderType, string folderName);

    int FindOrCreateOrganizationStructureDestination(string nodePath, IDictionary<KindCode, object> properties, bool isCreateEvent, ref string organizationProperties);

    int ClosestParentOfType(int objectId, int parentObjectTypeId);

    bool IsDescendantOf(int objectId, int objectClassId);

    IEnumerable<int> FilterDescendantsOf(IEnumerable<int> objectIds, int parentClassId);

    void Move(IEnumerable<int> objectIds, int destinationObjectId, bool forceCheck, bool callCustomAction = true, bool rulesConfirmed = false);

    void Remove(IEnumerable<int> objectIds, bool forceCheck = false, bool callCustomAction = true);

    bool IsComputer(int objectId);

    bool IsInWarehouse(int objectId);

    bool Replace(IEnumerable<int> toReplaceIds, int replaceWithId, int? moveOriginToId, int personId);

    void LogReplacement(Dictionary<int, IEnumerable<int>> idsReplacedBy, int personId);

    IEnumerable<int> GetPersonalMonitors(string objectIds);
}
