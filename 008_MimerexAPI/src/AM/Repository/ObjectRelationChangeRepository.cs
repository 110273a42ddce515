/*
 * Records a change entry for a node relation by handing it to the base repository's generic
 * insert.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Repository
{
    internal class ObjectRelationChangeRepository : RepositoryBase, IObjectRelationChangeRepository
    {
        public ObjectRelationChangeRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public void Create(NodeRelationCustChange change)
        {
            Create<NodeRelationCustChange>(change);
        }
    }
}
