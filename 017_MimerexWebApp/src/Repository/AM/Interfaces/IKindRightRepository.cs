/*
 * Stores access rights per property kind, including default rights for a new kind and removal of
 * all rights for one kind.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IKindRightRepository
    {
        KindRight GetById(int id);
        void Create(KindRight dbModel);
        void Update(KindRight dbModel);
        void DeleteBulk(IEnumerable<int> ids);
        void InsertDefaultValuesForNewKind(int kindId);
        void DeleteAllRightsForKind(int kindId);
    }
}
