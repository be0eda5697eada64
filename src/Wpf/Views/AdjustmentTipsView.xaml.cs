/*
 * Code-behind for the tip adjustment screen, which binds its controls to AdjustmentTipsViewModel
 * while the view is active. The card code decides which input looks active: fewer than four
 * characters highlights the last-four field, and four or more highlights the tip field. Payment
 * lists, the status panel, the order heading and the keypad and button commands are all fed from
 * the view model. Clicking a payment's radio button writes that payment back as the selected one.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Controls;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class AdjustmentTipsView : IViewFor<AdjustmentTipsViewModel>
    {
        /// <summary>
        /// Backs the ViewModel property as a dependency property, so WPF can set it and ReactiveUI
        /// can follow its changes.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                nameof(ViewModel),
                typeof(AdjustmentTipsViewModel),
                typeof(AdjustmentTipsView)
            );

        public AdjustmentTipsView()
        {
            InitializeComponent();
            // The bindings are made each time the view is activated, and all of them are disposed
            // together on deactivation.
            this.WhenActivated(disposable =>
            {
                // Tip field opacity follows the card code: "12" gives 0.25 and "1234" gives 1.0.
                // Null or blank text counts as short.
                this.OneWayBind(
                        ViewModel,
                        x => x.CardCode,
                        x => x.TipsInput.Opacity,
                        x => !string.IsNullOrWhiteSpace(x) && x.Length >= 4 ? 1.0d : 0.25d
                    )
                    .DisposeWith(disposable);
                // This is the mirror of the rule above, so exactly one of the two inputs is at
                // full opacity. For example, "12" gives 1.0 here.
                this.OneWayBind(
                        ViewModel,
                        x => x.CardCode,
                        x => x.Last4Input.Opacity,
                        x => string.IsNullOrWhiteSpace(x) || x.Length < 4 ? 1.0d : 0.25d
                    )
                    .DisposeWith(disposable);
                // Two-way, so the text typed in the last-four field becomes the card code that
                // drives the opacity and search title bindings.
                this.Bind(ViewModel, x => x.CardCode, x => x.Last4Input.Text)
                    .DisposeWith(disposable);
                // Tips are shown with a dollar sign and two decimals, e.g. 3.5 becomes "$3.50";
                // a typed amount, with or without the dollar sign, is written back to Tips, and
                // text that is not a number leaves Tips as it is.
                this.Bind(
                        ViewModel,
                        x => x.Tips,
                        x => x.TipsInput.Text,
                        x => $"${x:F2}",
                        x => decimal.TryParse(x?.TrimStart('$'), out var tips) ? tips : ViewModel.Tips
                    )
                    .DisposeWith(disposable);
                this.OneWayBind(
                        ViewModel,
                        x => x.StatusText,
                        x => x.StatusPanel.Text
                    )
                    .DisposeWith(disposable);
                this.OneWayBind(
                        ViewModel,
                        x => x.StatusState,
                        x => x.StatusPanel.State
                    )
                    .DisposeWith(disposable);

                // With OrderNumber 7 and Amount 12.5 this shows "ORDER #7 ($12.50)"; with no
                // selection it shows just "ORDER".
                this.OneWayBind(
                        ViewModel,
                        x => x.SelectedPayment,
                        x => x.OrderInfoTextBlock.Text,
                        x => x != null ? $"ORDER #{x.OrderNumber} (${x.Amount:F2})" : "ORDER"
                    )
                    .DisposeWith(disposable);

                // A card code of "1234" gives "SEARCH: *1234", and a blank code gives "SEARCH".
                this.OneWayBind(
                        ViewModel,
                        x => x.CardCode,
                        x => x.SearchTitle.Text,
                        x => !string.IsNullOrWhiteSpace(x)
                            ? $"SEARCH: *{x}"
                            : "SEARCH"
                    )
                    .DisposeWith(disposable);

                this.OneWayBind(
                        ViewModel,
                        x => x.AllPayments,
                        x => x.AllPaymentList.ItemsSource
                    )
                    .DisposeWith(disposable);
                // The searched list is a separate collection from AllPayments and is bound to its
                // own list control.
                this.OneWayBind(
                        ViewModel,
                        x => x.SearchedPayments,
                        x => x.SearchedPaymentList.ItemsSource
                    )
                    .DisposeWith(disposable);
                // The keypad runs the view model's commands: digits and backspace edit the card
                // code or the tip, whichever the selection makes active.
                this.OneWayBind(
                        ViewModel,
                        x => x.KeyboardEnterNumberCommand,
                        x => x.Keypad.EnterNumberCommand
                    )
                    .DisposeWith(disposable);
                this.OneWayBind(
                        ViewModel,
                        x => x.KeyboardBackspaceCommand,
                        x => x.Keypad.BackspaceCommand
                    )
                    .DisposeWith(disposable);
                this.OneWayBind(
                        ViewModel,
                        x => x.KeyboardClearCommand,
                        x => x.Keypad.ClearCommand
                    )
                    .DisposeWith(disposable);
                // BindCommand also ties the button's enabled state to the command's ability to
                // execute.
                this.BindCommand(
                        ViewModel,
                        x => x.CloseCommand,
                        x => x.CloseButton
                    )
                    .DisposeWith(disposable);
                this.BindCommand(
                        ViewModel,
                        x => x.AdjustTipsCommand,
                        x => x.AdjustTipsButton
                    )
                    .DisposeWith(disposable);
            });
            // The theme is applied once at construction, not on each activation, and it is skipped
            // when no locator or ResourceService is available.
            var locator = Locator.Current;
            if (locator == null) return;
            var resourceService = locator.GetService<Sdk.Wpf.Services.ResourceService>();
            resourceService?.SetTheme(Resources);
        }

        public AdjustmentTipsViewModel ViewModel
        {
            get => (AdjustmentTipsViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Explicit IViewFor implementation for ReactiveUI. The setter casts, so a value of any
        /// other type throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (AdjustmentTipsViewModel) value;
        }

        /// <summary>
        /// Only a RadioButton whose DataContext is a DejavooPayment changes the selection; any
        /// other sender or data is ignored.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton rb)
            {
                if (rb.DataContext is DejavooPayment model)
                    ViewModel.SelectedPayment = model;
            }
        }
    }
}
