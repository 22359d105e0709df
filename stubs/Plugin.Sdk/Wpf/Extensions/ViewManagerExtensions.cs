// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Wpf.Extensions
{
    using Resto.Front.Api.UI;

    /// <summary>Helpers for iikoFront's popups.</summary>
    public static class ViewManagerExtensions
    {
        /// <summary>The iikoFront permission an administrator has: editing the terminal settings.</summary>
        public const string AdminPermissionCode = "EDIT_TERMINAL_SETTINGS";

        /// <summary>Asks through iikoFront's permission popup for a user with <see cref="AdminPermissionCode"/>.</summary>
        /// <param name="viewManager">iikoFront's popups.</param>
        /// <returns>True when a user with the permission confirmed.</returns>
        public static bool CheckAdminPermission(this IViewManager viewManager)
            => viewManager.ShowCheckPermissionPopup(AdminPermissionCode, true) != null;
    }
}
