/*
 * Builds a single static AutoMapper configuration, once per process, from every mapping profile
 * found in this web application's assembly.
 */
namespace Mimerex.WebApp.Infrastructure
{
    using AutoMapper;
    using Models.Database;
    using Models.Sections;

    public class AutoMapperConfig
    {
        static readonly MapperConfiguration config = new MapperConfiguration(cfg =>
        {
            cfg.AddMaps(typeof(AutoMapperConfig).Assembly);
        });
        public static MapperConfiguration Configuration { get => config; }
    }
}
