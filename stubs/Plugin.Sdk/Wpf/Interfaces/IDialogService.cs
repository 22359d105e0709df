// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Wpf.Interfaces
{
    using Autofac.Core;
    using Plugin.Sdk.Wpf.Enums;
    using Plugin.Sdk.Wpf.Helpers;

    /// <summary>Shows the plug-in's WPF dialogs.</summary>
    public interface IDialogService
    {
        /// <summary>Shows the view of the view model as a modal dialog centred on the screen.</summary>
        /// <typeparam name="TViewModel">The view model, resolved from the container.</typeparam>
        /// <param name="attachingType">Whether the dialog is owned by the host's main window.</param>
        /// <param name="screen">The screen's work area.</param>
        /// <param name="parameters">The parameters for resolving the view model.</param>
        void ShowDialog<TViewModel>(ProcessAttachingType attachingType, ScreenArea screen, params Parameter[] parameters);

        /// <summary>Shows a message.</summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="buttonText">The button's text (the stand-in shows a plain OK button).</param>
        void ShowNotification(string title, string message, string buttonText);
    }
}
