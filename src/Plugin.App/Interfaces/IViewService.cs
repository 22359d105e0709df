using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Service for working with views.
    /// </summary>
    public interface IViewService
    {
        void ShowDejavooConfiguration(IViewManager viewManager);

        void ShowAdjustmentTips(IViewManager viewManager);
    }
}
