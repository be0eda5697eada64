/*
 * Shows a configuration form whose server, TPN and auth key text boxes are bound two-way to the
 * view model, along with the ViewManager each box uses. It also lists the terminals and wires the
 * add, save and close buttons to view-model commands. While the save command runs, the view's
 * Visibility follows it through TrueToHiddenConverter. At construction it applies a theme from a
 * located ResourceService.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Resto.Front.Api.UI;

namespace Plugin.App.Wpf.Views
{
    public partial class DejavooConfiguratorView : IViewFor<DejavooConfiguratorViewModel>
    {
        /// <summary>
        /// A dependency property lets ReactiveUI observe ViewModel assignments. It registers no
        /// default, so ViewModel starts null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(DejavooConfiguratorViewModel), typeof(DejavooConfiguratorView));

        public DejavooConfiguratorView()
        {
            InitializeComponent();
            // Every binding is added to the activation disposable, so it is removed on
            // deactivation and recreated on the next activation.
            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, x => x.Server, x => x.ServerInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Tpn, x => x.TpnInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.AuthKey, x => x.AuthKeyInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.ViewManager, x => x.ServerInput.ViewManager)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.ViewManager, x => x.TpnInput.ViewManager).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.ViewManager, x => x.AuthKeyInput.ViewManager)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.Terminals, x => x.TerminalIdList.ItemsSource).DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.AddTerminalCommand, x => x.AddTerminalButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton).DisposeWith(disposable);
                // WhenAnyObservable re-subscribes to the new command's IsExecuting stream whenever
                // ViewModel is replaced.
                this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter()).DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton).DisposeWith(disposable);
            });

            // Set theme
            var resourceService = Locator.Current?.GetService<ResourceService>();
            // If no locator or ResourceService is registered, the theme is skipped without error.
            resourceService?.SetTheme(Resources);
        }

        public DejavooConfiguratorViewModel ViewModel
        {
            get => (DejavooConfiguratorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning a non-null object of any other type throws InvalidCastException; null is
            // accepted.
            set => ViewModel = (DejavooConfiguratorViewModel)value;
        }
    }
}
