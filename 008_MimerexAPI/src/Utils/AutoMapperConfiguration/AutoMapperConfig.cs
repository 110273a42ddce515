/*
 * Holds one static MapperConfiguration, shared process-wide, built from the AutoMapper profiles
 * found in this class's assembly.
 */
using AutoMapper;

namespace Mimerex.API.Utils.AutoMapperConfiguration
{
    public class AutoMapperConfig
    {
        private static readonly MapperConfiguration config = new(cfg =>
        {
            cfg.AddMaps(typeof(AutoMapperConfig).Assembly);
        });

        public static MapperConfiguration Configuration => config;
    }
}
