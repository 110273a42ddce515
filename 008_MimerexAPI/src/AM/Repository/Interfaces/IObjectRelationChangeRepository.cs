/*
 * Exposes one write operation that records a node relation change.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

internal interface IObjectRelationChangeRepository
{
    void Create(NodeRelationCustChange change);
}
