/*
 * Declares software profile handling: lookup by id, reading per-object exceptions and checking
 * whether any computer uses a profile. Set applies an allow-all flag, a nullable profile id and
 * exceptions to many objects at once.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.API.AM.Service.Interfaces;

public interface ISoftwareProfileService
{
    tSwProfile GetById(int id);

    IEnumerable<ObjectSoftwareProfileException> GetObjectsExceptions(IEnumerable<int> objectIds);

    void Set(IEnumerable<int> objectIds, bool allowAllSoftware, int? profileId, IEnumerable<SoftwareProfileException> exceptions);

    bool IsSwProfileUsedOnAnyComputer();
}
