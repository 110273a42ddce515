/*
 * Looks up the icon associated with an object id.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.AM.Interfaces
{
    public interface IIconRepository
    {
        Task<tblIcon> GetByObjectId(int objectId);
    }
}
