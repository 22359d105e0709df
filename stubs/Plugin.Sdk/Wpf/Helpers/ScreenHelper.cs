// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Wpf.Helpers
{
    using System.Windows;

    /// <summary>Screen helpers (Windows only).</summary>
    public static class ScreenHelper
    {
        /// <summary>Returns the primary screen's work area.</summary>
        /// <returns>The work area.</returns>
        public static ScreenArea GetPrimaryScreen()
        {
            var area = SystemParameters.WorkArea;
            return new ScreenArea(area.Left, area.Top, area.Width, area.Height);
        }
    }
}
