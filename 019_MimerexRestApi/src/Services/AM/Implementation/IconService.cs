/*
 * Returns the icon record for an asset object by passing its id to the icon repository and handing
 * back the result unchanged, with no checks of its own.
 */
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.RestApi.Repositories.AM;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.Common.Implementation;

namespace Mimerex.RestApi.Services.AM.Implementation
{
    public class IconService : BaseService, IIconService
    {
        private readonly IIconRepository iconRepository;

        public IconService(IIconRepository iconRepository)
        {
            this.iconRepository = iconRepository;
        }

        public async Task<Mimerex.API.Common.Model.Database.tblIcon> GetByObjectId(int objectId)
        {
            var icon = await iconRepository.GetByObjectId(objectId);
            return icon;
        }
    }
}
