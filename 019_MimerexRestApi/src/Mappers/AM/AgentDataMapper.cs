using AutoMapper;
using Mimerex.RestApi.Config;
using DetectionModel = Mimerex.API.AM.Model.Detection;

namespace Mimerex.RestApi.Mappers.AM
{
    /// <summary>
    /// The agent's device identity converted to the asset library's by the map of RestApiProfile.
    /// </summary>
    public static class AgentDataMapper
    {
        private static readonly IMapper Mapper = AutoMapperConfig.Configuration.CreateMapper();

        public static DetectionModel.AgentData ToApiAgentData(Models.AM.AgentData agentData) => Mapper.Map<DetectionModel.AgentData>(agentData);
    }
}
