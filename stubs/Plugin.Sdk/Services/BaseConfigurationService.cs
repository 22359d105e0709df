// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Services
{
    using LazyCache;
    using Resto.Front.Api;
    using Serilog;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>Reads and saves an XML configuration file of the plug-in, cached.</summary>
    /// <typeparam name="T">The configuration type.</typeparam>
    public abstract class BaseConfigurationService<T> where T : class
    {
        private static readonly string CacheKey = "Plugin.Sdk.Config." + typeof(T).FullName;
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        /// <summary>Constructor.</summary>
        /// <param name="integrationService">iikoFront's integration services (the configs directory).</param>
        /// <param name="appCache">The cache.</param>
        /// <param name="logger">The logger.</param>
        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        /// <summary>Gets the name of the base configuration file shipped beside the plug-in assembly.</summary>
        protected abstract string BaseConfigFileName { get; }

        /// <summary>Gets the name of the configuration file in the configs directory.</summary>
        protected abstract string ConfigFileName { get; }

        /// <summary>Returns the configuration used when no file exists.</summary>
        /// <returns>The default configuration.</returns>
        protected abstract T GetDefaultConfig();

        /// <summary>Returns the configuration: the configs directory's file, else the base file, else the default.</summary>
        /// <returns>The configuration.</returns>
        public T Get() => _appCache.GetOrAdd(CacheKey, Load);

        /// <summary>Saves the configuration into the configs directory; the next <see cref="Get"/> returns it.</summary>
        /// <param name="config">The configuration.</param>
        public void Save(T config)
        {
            var directory = _integrationService.GetConfigsDirectoryPath();
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, ConfigFileName);
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, config);
            }

            _appCache.Add(CacheKey, config);
            _logger.Information("Configuration {FileName} saved", path);
        }

        private T Load()
        {
            var path = Path.Combine(_integrationService.GetConfigsDirectoryPath(), ConfigFileName);
            if (!File.Exists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), BaseConfigFileName);
            }

            if (!File.Exists(path))
            {
                _logger.Information("Configuration {FileName} not found, the default is used", ConfigFileName);
                return GetDefaultConfig();
            }

            using (var stream = File.OpenRead(path))
            {
                var config = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                _logger.Information("Configuration {FileName} loaded", path);
                return config;
            }
        }
    }
}
