// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Wpf.Services
{
    using Autofac;
    using Autofac.Core;
    using Plugin.Sdk.Wpf.Enums;
    using Plugin.Sdk.Wpf.Helpers;
    using Plugin.Sdk.Wpf.Interfaces;
    using System;
    using System.Threading;
    using System.Windows;

    /// <summary>Shows the plug-in's WPF dialogs (WPF is touched only inside the methods, which run on Windows only).</summary>
    public sealed class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;

        /// <summary>Constructor.</summary>
        /// <param name="scope">The container scope the view models are resolved from.</param>
        public DialogService(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <inheritdoc/>
        public void ShowDialog<TViewModel>(ProcessAttachingType attachingType, ScreenArea screen, params Parameter[] parameters)
        {
            object viewModel = _scope.Resolve<TViewModel>(parameters);
            var viewName = typeof(TViewModel).FullName.Replace(".ViewModels.", ".Views.");
            viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            var viewType = typeof(TViewModel).Assembly.GetType(viewName, true);
            RunOnUiThread(() =>
            {
                var view = (FrameworkElement)Activator.CreateInstance(viewType);
                view.DataContext = viewModel;
                var window = new Window
                {
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Owner = attachingType == ProcessAttachingType.Enabled ? Application.Current?.MainWindow : null,
                };
                window.SizeChanged += (s, e) =>
                {
                    window.Left = screen.Left + (screen.Width - window.ActualWidth) / 2;
                    window.Top = screen.Top + (screen.Height - window.ActualHeight) / 2;
                };
                window.ShowDialog();
            });
        }

        /// <inheritdoc/>
        public void ShowNotification(string title, string message, string buttonText)
            => RunOnUiThread(() => MessageBox.Show(message, title));

        /// <summary>Runs on the host application's UI thread when there is one, else on a new STA thread; waits.</summary>
        private static void RunOnUiThread(Action action)
        {
            var application = Application.Current;
            if (application != null)
            {
                application.Dispatcher.Invoke(action);
                return;
            }

            var thread = new Thread(() => action());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }
}
