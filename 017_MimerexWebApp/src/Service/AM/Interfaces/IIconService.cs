/*
 * Reads icons by id, system uid or name, downloads, writes and deletes them, and suggests icons
 * asynchronously.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.ViewModels.Admin;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IIconService
    {
        tblIcon GetById(int iconId);
        IEnumerable<tblIcon> GetByIds(IEnumerable<int> iconsIds);
        tblIcon GetSystemByUid(int iconUid);
        tblIcon GetByName(string name);
        /// <summary>
        /// Returns the icons for all the given ids as one byte array, not one array per icon.
        /// </summary>
        byte[] Download(IEnumerable<int> ids);
        int CreateOrUpdate(tblIcon icon);
        void Delete(IEnumerable<int> iconsIds);
        /// <summary>
        /// The only asynchronous member here, and its cancellation token has no default.
        /// </summary>
        Task<IEnumerable<SuggestIconViewModel>> SuggestIconAsync(string query, CancellationToken token);
    }
}
