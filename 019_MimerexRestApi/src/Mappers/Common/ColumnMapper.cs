using AutoMapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Config;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Mappers.Common
{
    /// <summary>
    /// Column values converted by the map of RestApiProfile.
    /// </summary>
    public static class ColumnMapper
    {
        private static readonly IMapper Mapper = AutoMapperConfig.Configuration.CreateMapper();

        public static ColumnValue ToColumnValue(vColumnValueLoc value) => Mapper.Map<ColumnValue>(value);
    }
}
