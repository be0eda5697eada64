/*
 * Configures the card terminal integration by giving the shared base configuration service two XML
 * file names and a fallback default. The injected integration service, cache and logger pass
 * straight to the base constructor.
 */
using LazyCache;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services.Configs
{
    public sealed class DejavooConfigurationService : BaseConfigurationService<DejavooConfig>
    {
        public DejavooConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
            :
            base(integrationService, appCache, logger)
        {
        }

        protected override string BaseConfigFileName => "base.dejavoo_config.xml";

        protected override string ConfigFileName => "dejavoo_config.xml";

        /// <summary>
        /// The default has a fixed server address and an empty terminal array, so Terminals holds
        /// zero entries rather than null.
        /// </summary>
        protected override DejavooConfig GetDefaultConfig()
        {
            var config = new DejavooConfig
            {
                Server = "https://api.spinpos.net",
                Terminals = new DejavooTerminal[0]
            };

            return config;
        }
    }
}
