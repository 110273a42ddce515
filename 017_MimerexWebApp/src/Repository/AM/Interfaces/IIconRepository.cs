/*
 * Data-access contract for icons. It supports lookup by id, by several ids, by system uid or by
 * name, creation returning an int, update, bulk delete, and an async suggestion search on query
 * text.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.ViewModels.Admin;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IIconRepository
    {
        tblIcon GetById(int iconId);
        IEnumerable<tblIcon> GetByIds(IEnumerable<int> iconsIds);
        tblIcon GetSystemByUid(int iconUid);
        void Delete(IEnumerable<int> iconsIds);
        tblIcon GetByName(string name);
        int Create(tblIcon icon);
        void Update(tblIcon icon);
        Task<IEnumerable<SuggestIconViewModel>> SuggestIconAsync(string query, CancellationToken cancellationToken);
    }
}
