/*
 * Edits the Dejavoo settings, which are a server value plus a list of terminals, each with a Tpn
 * and an AuthKey. The constructor starts loading the stored config into the bound properties.
 * Adding a terminal is allowed only while both Tpn and AuthKey are filled in. Saving writes a new
 * config built from Server and Terminals on a background task, then closes the view on its
 * dispatcher. Load and save errors are only logged.
 */
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Resto.Front.Api;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.Controls;
using Button = System.Windows.Controls.Button;
using MessageBoxButton = System.Windows.MessageBoxButton;
using Observable = System.Reactive.Linq.Observable;

namespace Plugin.App.Wpf.ViewModels
{
    public class DejavooConfiguratorViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly BaseConfigurationService<DejavooConfig> _configurationService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// The config last read by LoadConfig; saving builds a new object instead of changing this
        /// one.
        /// </summary>
        private DejavooConfig _config;

        [Reactive] public string Server { get; set; }
        [Reactive] public string Tpn { get; set; }
        [Reactive] public string AuthKey { get; set; }

        [Reactive] public ObservableCollection<DejavooTerminal> Terminals { get; set; }

        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)!.View.Dispatcher;

        public string UrlPathSegment => "DejavooConfiguratorView";

        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ICommand RemoveTerminalIdCommand { get; }

        public ReactiveCommand<Unit, Unit> AddTerminalCommand { get; }
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(((HostScreen as AppRouterScreen)!.View as Window).Close);

        public DejavooConfiguratorViewModel(ILogger logger, BaseConfigurationService<DejavooConfig> configurationService, IScreen screen, IDialogService dialogService, IViewManager viewManager)
        {
            HostScreen = screen;
            ViewManager = viewManager;
            _configurationService = configurationService;
            _dialogService = dialogService;
            _logger = logger;

            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig);
            
            _disposables = new CompositeDisposable();

            _disposables.Add(
                LoadConfigCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }));

            _disposables.Add(
                SaveConfigCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }));

            // Removes the given terminal from the current Terminals collection.
            RemoveTerminalIdCommand = ReactiveCommand.Create<DejavooTerminal>(item => Terminals.Remove(item));
            
            // Enabled only while both Tpn and AuthKey are non-blank.
            AddTerminalCommand = ReactiveCommand
                .CreateFromObservable(AddTerminal,
                    this.WhenAnyValue(x => x.Tpn, x => x.AuthKey)
                        .Select(x => !string.IsNullOrWhiteSpace(x.Item1) && !string.IsNullOrWhiteSpace(x.Item2)))
                .DisposeWith(_disposables);

            // Starts the load without waiting for it; errors reach the ThrownExceptions logger
            // above.
            LoadConfigCommand.Execute().RunAsync(default);
        }

        /// <summary>
        /// An exact Tpn and AuthKey pair that already exists is not added again, but the inputs are
        /// cleared either way. The first terminal added to an empty list is marked IsMain, and
        /// later ones are not.
        /// </summary>
        public IObservable<Unit> AddTerminal()
        {
            return Observable
                .Start(() =>
                {
                    if (!Terminals.Any(item => item.Tpn == Tpn && item.AuthKey == AuthKey))
                    {
                        Terminals.Add(new DejavooTerminal { Tpn = Tpn, AuthKey = AuthKey, IsMain = !Terminals.Any() });
                    }

                    AuthKey = string.Empty;
                    Tpn = string.Empty;
                }, RxApp.MainThreadScheduler);
        }
        
        /// <summary>
        /// Replaces Terminals with a new collection, treating a null list in the config as empty.
        /// </summary>
        public IObservable<Unit> LoadConfig()
        {
            return Observable
                .Start(() =>
                {
                    _config = _configurationService.Get();

                    Server = _config.Server;

                    var terminals = _config.Terminals;
                    Terminals = new ObservableCollection<DejavooTerminal>(terminals ?? Enumerable.Empty<DejavooTerminal>());
                }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Only Server and Terminals are set on the saved object. The work runs on a task-pool
        /// thread, so closing the view is marshalled back through Dispatcher.Invoke. If Save
        /// throws, the view stays open and the error is logged.
        /// </summary>
        public IObservable<Unit> SaveConfig()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    _configurationService.Save(new DejavooConfig()
                    {
                        Server = Server,
                        Terminals = Terminals.ToArray()
                    });

                    Dispatcher.Invoke(() => (HostScreen as AppRouterScreen)!.View.Close());
                }), RxApp.MainThreadScheduler);
        }
    }
}
