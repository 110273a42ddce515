/*
 * Converts person records to and from the REST API's user shapes; each method is a single Map call
 * on one shared mapper.
 */
using AutoMapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Config;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Mappers.Common
{
    /// <summary>
    /// Person shapes converted by the maps of RestApiProfile.
    /// </summary>
    public static class PersonMapper
    {
        /// <summary>
        /// Created once, when the class is first used, and reused by all three conversions.
        /// </summary>
        private static readonly IMapper Mapper = AutoMapperConfig.Configuration.CreateMapper();

        public static UserBase ToUserBase(this tPerson person) => Mapper.Map<UserBase>(person);

        public static UserBase ToUserBase(TicketRequester requester) => Mapper.Map<UserBase>(requester);

        public static tPerson ToTPerson(User user) => Mapper.Map<tPerson>(user);
    }
}
