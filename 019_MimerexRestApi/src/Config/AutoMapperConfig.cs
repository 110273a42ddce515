using AutoMapper;

namespace Mimerex.RestApi.Config
{
    public class AutoMapperConfig
    {
        /// <summary>
        /// Built once per process from every Profile in this assembly (RestApiProfile).
        /// </summary>
        static readonly MapperConfiguration config = new MapperConfiguration(cfg =>
        {
            cfg.AddMaps(typeof(AutoMapperConfig).Assembly);
        });
        public static MapperConfiguration Configuration { get => config; }
    }
}
