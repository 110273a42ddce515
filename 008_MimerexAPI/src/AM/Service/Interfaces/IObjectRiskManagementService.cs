/*
 * Declares three risk-management operations keyed by person or relation: an update for a person
 * and two yes-or-no checks, one of which takes an optional property.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using System.Globalization;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IObjectRiskManagementService
{
    void UpdateRiskManagementRelations(int personId);
    bool IsRiskManagementRelatedDataUpdated(int personId, int? nodeRelationId, Property prop = null);
    bool IsRiskManagementRelation(int relationId);
}
