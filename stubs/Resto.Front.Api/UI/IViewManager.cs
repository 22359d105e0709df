// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.UI
{
    using Resto.Front.Api.Data.Security;

    /// <summary>iikoFront's popups shown to the cashier.</summary>
    public interface IViewManager
    {
        /// <summary>Shows a message with an OK button.</summary>
        void ShowOkPopup(string title, string message);

        /// <summary>Shows an error message.</summary>
        void ShowErrorPopup(string message);

        /// <summary>Asks for the PIN of a user who has the permission; returns that user, or null.</summary>
        IUser ShowCheckPermissionPopup(string permissionCode, bool showConfirmPopupAnyway);
    }
}
