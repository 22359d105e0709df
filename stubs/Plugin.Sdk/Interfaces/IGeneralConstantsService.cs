// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Interfaces
{
    /// <summary>The plug-in's general constants.</summary>
    public interface IGeneralConstantsService
    {
        /// <summary>Gets the PIN of the iikoFront user the plug-in acts as.</summary>
        string IikoUserPin { get; }
    }
}
