/*
 * Returns the icon for an object id by passing it straight to the icon repository, with no rights
 * check and no change to the result.
 */
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;

namespace Mimerex.RestApi.Services.AM;

public class IconService : BaseService, IIconService
{
    private readonly IIconRepository iconRepository;

    public IconService(IIconRepository iconRepository)
    {
        this.iconRepository = iconRepository;
    }

    public async Task<tblIcon> GetByObjectId(int objectId)
    {
        var icon = await iconRepository.GetByObjectId(objectId);

        return icon;
    }
}
