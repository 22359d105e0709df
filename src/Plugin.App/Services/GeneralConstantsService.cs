using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    /// <summary>
    /// Represents a service for getting about plugin constants.
    /// </summary>
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        /// <summary>
        /// The iiko plugin license.
        /// </summary>
        public const int PluginLicense = 21016318;

        /// <summary>
        /// The plugin version.
        /// </summary>
        public const string Version = "0.1.1.132";

        /// <summary>
        /// Gets the iiko plugin license.
        /// </summary>
        public int PluginLicenseModuleId => PluginLicense;
        
        /// <summary>
        /// Gets a <see cref="string"/> value representing the Front 
        /// system's admin PIN code for event logging.
        /// </summary>
        public string IikoUserPin => "<USER_PIN>";

        /// <summary>
        /// Gets a <see cref="string"/> value representing the release version.
        /// </summary>
        public string ReleaseVersion => Version;

        /// <summary>
        /// Gets a <see cref="string"/> value representing a key for sending messages to a sentry service.
        /// </summary>
        public string SentryDsn => "<SENTRY_DSN>";

        /// <summary>
        /// Gets a <see cref="string"/> value representing a url for sending messages to ELK service.
        /// </summary>
        /// <returns>The value representing a url for sending messages to ELK service.</returns>
        public string ElkUrl => "https://logs.elk.example";

        /// <summary>
        /// Gets a <see cref="string"/> value representing a project name.
        /// </summary>
        public string ProjectName => "iiko-dejavoo";

        /// <summary>
        /// Gets a <see cref="string"/> value representing a release type.
        /// </summary>
        public string ReleaseType => "official";
    }
}
