/*
 * Editable copy of the saved Dejavoo configuration. The constructor copies the server and builds a
 * new object for each terminal, so edits in the view change only these copies. The add and remove
 * commands change only the local list, and Save writes a new DejavooConfig from the current values
 * and confirms with a popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// View model of the Dejavoo configuration: the server and the terminals.
    /// </summary>
    public class DejavooConfiguratorViewModel : ReactiveObject
    {
        private readonly BaseConfigurationService<DejavooConfig> _configurationService;
        private readonly IViewManager _viewManager;

        public DejavooConfiguratorViewModel(BaseConfigurationService<DejavooConfig> configurationService, IViewManager viewManager)
        {
            _configurationService = configurationService;
            _viewManager = viewManager;

            var config = configurationService.Get();
            Server = config.Server;
            // A configuration with null Terminals gives an empty list. Each terminal is copied
            // field by field so the stored objects are not edited in place.
            Terminals = new ObservableCollection<DejavooTerminal>((config.Terminals ?? Array.Empty<DejavooTerminal>())
                .Select(item => new DejavooTerminal { Tpn = item.Tpn, AuthKey = item.AuthKey, IsMain = item.IsMain, MerchantNumber = item.MerchantNumber }));

            AddTerminalCommand = ReactiveCommand.Create(() => Terminals.Add(new DejavooTerminal()));
            // Removing a terminal that is not in the list does nothing.
            RemoveTerminalCommand = ReactiveCommand.Create<DejavooTerminal>(terminal => Terminals.Remove(terminal));
            SaveCommand = ReactiveCommand.Create(Save);
        }

        /// <summary>
        /// ReactiveUI.Fody turns this into a property that raises change notifications for the
        /// binding.
        /// </summary>
        [Reactive]
        public string Server { get; set; }

        public ObservableCollection<DejavooTerminal> Terminals { get; }

        public ReactiveCommand<Unit, Unit> AddTerminalCommand { get; }

        public ReactiveCommand<DejavooTerminal, Unit> RemoveTerminalCommand { get; }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        private void Save()
        {
            // Save runs before the popup, so the confirmation appears only if saving returns
            // without throwing.
            _configurationService.Save(new DejavooConfig { Server = Server, Terminals = Terminals.ToArray() });
            _viewManager.ShowOkPopup("Dejavoo", "The configuration is saved.");
        }
    }
}
