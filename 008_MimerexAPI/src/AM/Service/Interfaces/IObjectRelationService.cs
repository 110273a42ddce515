/*
 * Declares creating, editing, removing and copying relations between objects, keyed by relation id
 * or by begin and end object ids with a relation type.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using System.Data;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IObjectRelationService
{
    /// <summary>
    /// relationId defaults to 0 and personId may be null.
    /// </summary>
    int Create(int beginObjectId, int endObjectId, int relationTypeId, int? personId, int relationId = 0);

    int Edit(int relationId, int relationTypeId, int personId);

    void Remove(int relationId, int personId);

    void RecalcRequiredRelationFields(int? nodeRelationType, int? nodeRelationId);

    IEnumerable<NodeRelation> GetRelationsByNodeId(int nodeId);

    bool Copy(int fromId, IEnumerable<int> toIds, int? personId, bool moveFromOrigin = false);
}
