/*
 * Supplies the external configuration: the one set in ProviderSetting when present, otherwise a
 * default object whose indexer returns string.Empty for every key and discards assignments.
 */
using Mimerex.API.Setting;

namespace Mimerex.API.Context
{
    internal class ConfigurationFactory
    {
        public static IExternalConfiguration ProvideConfiguration()
        {
            if (ProviderSetting.ExternalConfigurationProvider != null)
                return ProviderSetting.ExternalConfigurationProvider;

            return new DefaultExternalConfiguration();
        }

        class DefaultExternalConfiguration : IExternalConfiguration
        {
            public string this[string key]
            {
                get => string.Empty;
                set { }
            }
        }
    }
}
