// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Wpf.Enums
{
    /// <summary>Whether a dialog is attached to (owned by) the host's main window.</summary>
    public enum ProcessAttachingType
    {
        /// <summary>The dialog is a free window.</summary>
        Disabled,

        /// <summary>The dialog is owned by the host's main window.</summary>
        Enabled,
    }
}
