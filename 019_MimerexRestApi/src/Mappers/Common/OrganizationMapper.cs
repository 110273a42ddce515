using AutoMapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Config;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Mappers.Common
{
    /// <summary>
    /// Organizations converted to accounts by the map of RestApiProfile.
    /// </summary>
    public static class OrganizationMapper
    {
        private static readonly IMapper Mapper = AutoMapperConfig.Configuration.CreateMapper();

        public static tAccount ToTAccount(this Organization organization) => Mapper.Map<tAccount>(organization);
    }
}
