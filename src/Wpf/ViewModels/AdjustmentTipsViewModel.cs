/*
 * Backs a screen for adding or changing the tip on earlier card payments. The constructor loads
 * payments from the payments service. Typing exactly four card digits filters them into
 * SearchedPayments, and picking one copies its card digits and current tip into the form.
 * SelectedPayment sets the keypad mode: with no selection the keys edit CardCode, and with a
 * selection they edit Tips. AdjustTips checks the input, fetches the order and payment again by id
 * and passes the tip to the terminal service. StatusState and StatusText report each outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Threading;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;
using StatusPanelState = Plugin.Sdk.Wpf.Controls.StatusPanelState;

namespace Plugin.App.Wpf.ViewModels
{
    public class AdjustmentTipsViewModel: ReactiveObject, IRoutableViewModel
    {
        /// <summary>
        /// Holds the subscriptions made in the constructor.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;
        private readonly IDejavooPaymentsTypeService _paymentsTypeService;
        private readonly IDejavooTerminalService _terminalService;
        private readonly IOperationService _operationService;

        [Reactive] public string CardCode { get; set; }
        [Reactive] public decimal Tips { get; set; }
        [Reactive] public DejavooPayment SelectedPayment { get; set; }
        [Reactive] public string StatusText { get; set; }
        [Reactive] public StatusPanelState StatusState { get; set; }

        [Reactive] public ObservableCollection<DejavooPayment> AllPayments { get; set; }
        [Reactive] public ObservableCollection<DejavooPayment> SearchedPayments { get; set; }

        /// <summary>
        /// The view's dispatcher, reached through the host screen, which must be an
        /// AppRouterScreen.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)!.View.Dispatcher;

        public string UrlPathSegment => @"AdjustmentTipsViewModel";

        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<string, Unit> KeyboardEnterNumberCommand { get; }
        public ReactiveCommand<Unit, Unit> KeyboardBackspaceCommand { get; }
        public ReactiveCommand<Unit, Unit> KeyboardClearCommand { get; }

        public ReactiveCommand<Unit, Unit> LoadCommand { get; }
        public ReactiveCommand<Unit, Unit> AdjustTipsCommand { get; }
        /// <summary>
        /// A new command is built each time this property is read.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create((HostScreen as AppRouterScreen).View.Close);

        public AdjustmentTipsViewModel(ILogger logger, IScreen screen, IDialogService dialogService, IDejavooPaymentsTypeService paymentsTypeService, IDejavooTerminalService terminalService, IOperationService operationService, IViewManager viewManager)
        {
            _logger = logger;
            HostScreen = screen;
            _dialogService = dialogService;
            _paymentsTypeService = paymentsTypeService;
            _terminalService = terminalService;
            _operationService = operationService;
            ViewManager = viewManager;

            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);

            _disposables = new CompositeDisposable();

            _disposables.Add(
                LoadCommand.ThrownExceptions.Subscribe(ex =>
                {
                    // Load failures are only logged here, so the screen keeps whatever state it
                    // had.
                    _logger.Error(ex, ex.Message);
                }));
            
            // Searches only once exactly four digits are entered. The 500 ms throttle waits for
            // input to settle before the length is checked, so a fast fourth keypress followed by
            // an edit searches nothing.
            _disposables.Add(
                this.WhenAnyValue(x => x.CardCode)
                    .Throttle(TimeSpan.FromMilliseconds(500))
                    .Where(x => !string.IsNullOrWhiteSpace(x) && x.Length == 4)
                    .Subscribe(x => SearchObservable(x)));

            // WhenAnyValue emits the current value on subscribe, so this also fires for the
            // initial unset code and resets the form at construction.
            _disposables.Add(
                this.WhenAnyValue(x => x.CardCode)
                    .Where(x => string.IsNullOrWhiteSpace(x))
                    .Subscribe(_ => ClearObservable()));

            // Setting CardCode here feeds the search pipeline above, so a four-character CardLast4
            // rebuilds SearchedPayments about 500 ms later.
            _disposables.Add(
                this.WhenAnyValue(x => x.SelectedPayment)
                    .Subscribe(x =>
                    {
                        CardCode = x?.CardLast4 ?? string.Empty;
                        Tips = x?.Tip ?? decimal.Zero;
                    }));

            // The command is enabled only while a payment is selected, but AdjustTips still checks
            // for null itself.
            AdjustTipsCommand = ReactiveCommand.CreateFromObservable(AdjustTips,
                this.WhenAnyValue(x => x.SelectedPayment)
                    .Select(x => x != null));

            KeyboardEnterNumberCommand = ReactiveCommand.Create<string>(KeyboardEnterNumber);
            KeyboardBackspaceCommand = ReactiveCommand.Create(KeyboardBackspace);
            KeyboardClearCommand = ReactiveCommand.Create(KeyboardClear);

            // RunAsync subscribes so the load actually starts; the constructor does not wait for
            // it.
            LoadCommand.Execute().RunAsync(default);
        }

        /// <summary>
        /// Observable.Start schedules the work when it is called, so callers that ignore the
        /// returned observable still run it, on the UI scheduler because it sets bound properties.
        /// </summary>
        public IObservable<Unit> LoadObservable()
        {
            return Observable
                .Start(Load, RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> SearchObservable(string card)
        {
            return Observable
                .Start(() => Search(card), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> ClearObservable()
        {
            return Observable
                .Start(Clear, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Resets the inputs and replaces AllPayments; a null result from the service counts as an
        /// empty list and leaves an error status.
        /// </summary>
        private void Load()
        {
            CardCode = string.Empty;
            Tips = decimal.Zero;

            var payments = _paymentsTypeService.GetDejavooPayments();
            AllPayments = new ObservableCollection<DejavooPayment>(payments ?? Enumerable.Empty<DejavooPayment>());
            
            if (!AllPayments.Any())
            {
                StatusState = StatusPanelState.Error;
                StatusText = @"No payments were found in closed orders for an authorized user.";

                return;
            }

            ClearStatus();
        }

        /// <summary>
        /// Blank or short codes only reset the status and leave the previous SearchedPayments as
        /// they are.
        /// </summary>
        private void Search(string card)
        {
            if (string.IsNullOrWhiteSpace(card))
            {
                ClearStatus();
                return;
            }

            if (card.Length < 4)
            {
                ClearStatus();
                return;
            }

            // Exact match on the last four digits: "1234" keeps only payments whose CardLast4 is
            // "1234".
            var data = AllPayments?.Where(item => item.CardLast4 == card) ?? Enumerable.Empty<DejavooPayment>();
            
            SearchedPayments = new ObservableCollection<DejavooPayment>(data);
            if (!SearchedPayments.Any())
            {
                StatusState = StatusPanelState.Error;
                StatusText = $@"Search for {card} returned no results.";
                return;
            }

            ClearStatus();
        }

        /// <summary>
        /// Nulling SelectedPayment also triggers the selection subscription, which resets CardCode
        /// and Tips again.
        /// </summary>
        private void Clear()
        {
            Tips = decimal.Zero;

            if (SelectedPayment != null)
            {
                // The payment object's own selection flag is turned off before the reference is
                // dropped.
                SelectedPayment.IsSelect = false;
                SelectedPayment = null;
            }

            CardCode = string.Empty;
            // The collection is emptied in place, and a null collection is skipped.
            SearchedPayments?.Clear();
        }

        /// <summary>
        /// Checks run in this order: a payment is selected, the tip is not negative, large tips are
        /// confirmed, then the order and the payment still exist.
        /// </summary>
        public IObservable<Unit> AdjustTips()
        {
            return Observable
                .Start(() =>
                {
                    if (SelectedPayment == null)
                    {
                        StatusState = StatusPanelState.Error;
                        StatusText = @"To add a tip you need to select a payment.";
                        return;
                    }

                    if (Tips < decimal.Zero)
                    {
                        StatusState = StatusPanelState.Error;
                        StatusText = @"To add a tip, you must specify a zero (to cancel a tip) or a positive amount.";
                        return;
                    }

                    // Tips above 30% of the payment amount need confirmation: 4.00 on 10.00 gives
                    // 0.4 and asks, while 3.00 gives exactly 0.3 and does not.
                    if (Tips / SelectedPayment.Amount > 0.3m)
                    {
                        var response = _dialogService.ShowYesNo(
                            string.Empty,
                            $"Are you sure you want to proceed with the payment?\nTip amount {Tips:F2}",
                            "Yes",
                            "No");

                        if (!response)
                        {
                            StatusState = StatusPanelState.Error;
                            StatusText = @"You refused to add a tip.";
                            return;
                        }
                    }

                    // The stored payment is only a snapshot, so the live order is fetched by id
                    // before anything is changed.
                    var order = _operationService.TryGetOrderById(SelectedPayment.OrderId);
                    if (order == null)
                    {
                        StatusState = StatusPanelState.Warning;
                        StatusText = $@"Order {SelectedPayment.OrderNumber} is no longer available. " +
                                     "Perhaps it was changed on another IikoFront terminal.";
                        return;
                    }

                    var payment = order.Payments.FirstOrDefault(item => item.Id == SelectedPayment.PaymentId);
                    if (payment == null)
                    {
                        StatusState = StatusPanelState.Warning;
                        StatusText = $@"Payment {SelectedPayment.PaymentId} is no longer available. " +
                                     "Perhaps it was changed on another IikoFront terminal.";
                        return;
                    }

                    try
                    {
                        _terminalService.AdjustTipToPayment(order, payment, Tips, _operationService);
                        // This must come before Clear, which nulls SelectedPayment and zeroes
                        // Tips.
                        SelectedPayment.Tip = Tips;
                        Clear();

                        StatusState = StatusPanelState.Success;
                        StatusText = @"The tip was added successfully. " +
                                     @"If you need to add an additional tip, you can continue by selecting a new payment.";
                    }
                    catch (Exception e)
                    {
                        // On failure the snapshot's Tip is left unchanged and the form keeps the
                        // selection.
                        _logger.Error(e, e.Message);
                        StatusState = StatusPanelState.Warning;
                        StatusText = @"Failed to add tip. Something went wrong: " + e.Message;
                    }
                }, RxApp.MainThreadScheduler);
        }
        
        /// <summary>
        /// In card mode each key is appended while CardCode is shorter than four characters. In tip
        /// mode, digits enter from the cents side: from 0, pressing 5, then 2, then 7 gives 0.05,
        /// 0.52 and 5.27.
        /// </summary>
        private void KeyboardEnterNumber(string number)
        {
            if (SelectedPayment == null)
            {
                // ограничение длины кода банковской карты
                if (CardCode.Length < 4)
                {
                    CardCode += number;
                }
            }
            else
            {
                // ограничение суммы чаевых до 10 000 000
                if (Tips < 10000000 && decimal.TryParse(number, out var decimalNumber))
                {
                    // Input that does not parse as a number is ignored by the TryParse above.
                    Tips = Tips * 10 + (decimalNumber / 100);
                }
            }

            // Any keypress replaces an earlier error or success message with the ready prompt.
            ClearStatus();
        }

        /// <summary>
        /// In tip mode this undoes one digit: 5.27 is formatted as "5.27", cut to "5.2" and divided
        /// by ten to give 0.52; 0.05 becomes "0.0" and so 0.
        /// </summary>
        private void KeyboardBackspace()
        {
            if (SelectedPayment == null)
            {
                if (CardCode.Length > 0)
                {
                    CardCode = CardCode.Remove(CardCode.Length - 1);
                }
            }
            else
            {
                if (Tips > decimal.Zero)
                {
                    var tipString = Tips.ToString(@"F2");
                    if (decimal.TryParse(tipString.Remove(tipString.Length - 1), out var decimalNumber))
                    {
                        Tips = decimalNumber / 10;
                    }
                }
            }

            ClearStatus();
        }

        /// <summary>
        /// Clears only the field that the current keypad mode edits.
        /// </summary>
        private void KeyboardClear()
        {
            if (SelectedPayment == null)
            {
                CardCode = string.Empty;
            }
            else
            {
                Tips = decimal.Zero;
            }

            ClearStatus();
        }

        /// <summary>
        /// Resets the status panel to the ready state and its prompt.
        /// </summary>
        private void ClearStatus()
        {
            StatusState = StatusPanelState.Ready;
            StatusText = "Select a payment to add a tip or use search.";
        }
    }
}
