namespace Plugin.App.Services.Configs
{
    using LazyCache;
    using Models;
    using Plugin.Sdk.Services;
    using Resto.Front.Api;
    using Serilog;
    using System;

    /// <summary>Конфигуратор для <see cref="DejavooConfig"/>.</summary>
    public sealed class DejavooConfigurationService : BaseConfigurationService<DejavooConfig>
    {
        /// <summary>Конструктор.</summary>
        /// <param name="integrationService">Механизм общения с кассой.</param>
        /// <param name="appCache">Кэш.</param>
        /// <param name="logger">Объект логгера.</param>
        public DejavooConfigurationService(IPluginIntegrationService integrationService,
                                         IAppCache appCache,
                                         ILogger logger)
            : base(integrationService, appCache, logger)
        {
        }

        /// <inheritdoc/>
        protected override string BaseConfigFileName => "base.dejavoo_config.xml";

        /// <inheritdoc/>
        protected override string ConfigFileName => "dejavoo_config.xml";

        /// <inheritdoc/>
        protected override DejavooConfig GetDefaultConfig() => new()
        {
            Server = "https://api.spinpos.net",
            Terminals = Array.Empty<DejavooTerminal>(),
        };
    }
}
