/*
 * Opens plugin dialogs on the primary screen through the injected dialog service, handing the
 * caller's view manager to each view model as a named parameter. The configurator opens only after
 * the admin permission check passes; otherwise a notification is shown instead.
 */
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Resto.Front.Api.UI;

namespace Plugin.App.Services
{
    /// <summary>
    /// Service for working with views.
    /// </summary>
    public class ViewService : IViewService
    {
        private readonly Sdk.Wpf.Interfaces.IDialogService _dialogService;

        public ViewService(Sdk.Wpf.Interfaces.IDialogService dialogService)
        {
            _dialogService = dialogService;
        }
        
        /// <summary>
        /// Shows the view configurator.
        /// </summary>
        /// <param name="viewManager">The service property iiko view.</param>
        public void ShowDejavooConfiguration(IViewManager viewManager)
        {
            if (viewManager.CheckAdminPermission())
            {
                // Autofac matches a NamedParameter by name, so "viewManager" must equal the view
                // model's constructor argument name.
                _dialogService.ShowDialog<DejavooConfiguratorViewModel>(
                    ProcessAttachingType.Disabled,
                    ScreenHelper.GetPrimaryScreen(), 
                    new Autofac.NamedParameter("viewManager", viewManager));   
                
                // Returning here stops the error notification below from also appearing after the
                // dialog.
                return;
            }
            _dialogService.ShowNotification("Error", "To save data, you must use a PIN code for a user with administrator rights.", "Back");
        }

        /// <summary>
        /// Shows the tips adjustment view.
        /// </summary>
        /// <param name="viewManager">The service property iiko view.</param>
        public void ShowAdjustmentTips(IViewManager viewManager)
        {
            // Unlike the configurator, this dialog has no permission check and uses
            // ProcessAttachingType.Enabled.
            _dialogService.ShowDialog<AdjustmentTipsViewModel>(
                ProcessAttachingType.Enabled,
                ScreenHelper.GetPrimaryScreen(), 
                new Autofac.NamedParameter("viewManager", viewManager));
        }
    }
}
