// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api
{
    /// <summary>The plug-in's link to iikoFront's integration services.</summary>
    public interface IPluginIntegrationService
    {
        /// <summary>Returns the folder where the plug-in keeps its configuration files.</summary>
        string GetConfigsDirectoryPath();
    }
}
