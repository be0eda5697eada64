/*
 * Exercises tip adjustment on closed card payments through the plug-in's own services. Each test
 * drives the front with typed commands to open, pay and close orders, then resolves the terminal
 * service, the payments-type service or the adjustment view model from the plug-in's container.
 * Tips are read back as order donations, and the server log shows whether an adjustment was sent.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using Xunit;

namespace Plugin.Tests
{
    public class TipAdjustmentTests
    {
        [Fact]
        public void Adjusting_a_tip_replaces_the_tip_donation_and_prints_the_slip()
        {
            using var restaurant = new Restaurant();
            restaurant.Run("order 50", "pay 1", "close 1");
            var terminalService = restaurant.Resolve<IDejavooTerminalService>();
            var operations = PluginContext.Operations;
            var order = restaurant.Order(1);
            // Marks the output so the slip check looks only at text printed by the adjustment.
            var start = restaurant.Output.Length;

            terminalService.AdjustTipToPayment(order, order.Payments.Single(), 7m, operations);

            Assert.Contains("TipAdjust tpn=TPN1", restaurant.ServerLog);
            Assert.Contains("*4242", restaurant.Output.Substring(start));
            // The earlier 5 tip donation is gone, leaving only the 7.
            Assert.Equal(new[] { 7m }, TipSums(restaurant));

            terminalService.AdjustTipToPayment(order, order.Payments.Single(), 0m, operations);

            // A zero tip leaves no tip donation at all.
            Assert.Empty(TipSums(restaurant));
        }

        [Fact]
        public void Payments_for_adjustment_are_todays_closed_card_payments_with_their_tips()
        {
            using var restaurant = new Restaurant();
            restaurant.Run("order 50", "pay 1", "close 1", "order 20", "pay 2");

            // Order 2 is paid but not closed, so only order 1 is listed; its 5 tip is 10% of 50,
            // the server's tip percent.
            var payment = restaurant.Resolve<IDejavooPaymentsTypeService>().GetDejavooPayments().Single();

            Assert.Equal((1, 50m, "4242", 5m), (payment.OrderNumber, payment.Amount, payment.CardLast4, payment.Tip));
        }

        [Fact]
        public void The_keypad_enters_the_card_digits_then_the_tip_and_a_large_tip_is_confirmed_first()
        {
            using var restaurant = new Restaurant();
            restaurant.Run("order 10", "pay 1", "close 1", "order 10", "pay 2");
            var dialogs = new RefusingDialogs();
            var viewModel = restaurant.Resolve<ILifetimeScope>().Resolve<AdjustmentTipsViewModel>(
                new TypedParameter(typeof(IScreen), null), new TypedParameter(typeof(IDialogService), dialogs), new NamedParameter("viewManager", null));

            // Only the first four digits end up in CardCode.
            foreach (var digit in "42425")
            {
                viewModel.KeyboardEnterNumberCommand.Execute(digit.ToString()).Subscribe();
            }

            Assert.Equal("4242", viewModel.CardCode);
            // Order 2 has the same card but is not closed, so one match is expected.
            Assert.True(Restaurant.Eventually(() => viewModel.SearchedPayments?.Count == 1, 3));

            viewModel.SelectedPayment = viewModel.SearchedPayments.Single();
            // 1 is the 10% tip on the order of 10.
            Assert.Equal(1m, viewModel.Tips);
            foreach (var digit in "125")
            {
                viewModel.KeyboardEnterNumberCommand.Execute(digit.ToString()).Subscribe();
            }

            // Digits shift in as cents: 1.00 becomes 10.01, then 100.12, then 1001.25; backspace
            // drops the last digit, giving 100.12.
            Assert.Equal(1001.25m, viewModel.Tips);
            viewModel.KeyboardBackspaceCommand.Execute().Subscribe();
            Assert.Equal(100.12m, viewModel.Tips);

            viewModel.AdjustTipsCommand.Execute().Subscribe();

            // The large tip was asked about once, and the refusal stopped it before any request
            // reached the server.
            Assert.Equal(1, dialogs.Asked);
            Assert.Equal("You refused to add a tip.", viewModel.StatusText);
            Assert.DoesNotContain("TipAdjust", restaurant.ServerLog);
        }

        private static decimal[] TipSums(Restaurant restaurant) =>
            restaurant.Order(1).Donations.Where(donation => donation.Type.Name == "Credit Card Tips").Select(donation => donation.Sum).ToArray();

        private sealed class RefusingDialogs : IDialogService
        {
            public int Asked { get; private set; }

            public void ShowDialog<TViewModel>(ProcessAttachingType attachingType, System.Windows.Rect screen, params Autofac.Core.Parameter[] parameters)
                where TViewModel : class => throw new NotSupportedException();

            /// <summary>
            /// Counts each question and always answers no, as the count after incrementing is never
            /// below zero.
            /// </summary>
            public bool ShowYesNo(string title, string message, string yes, string no) => ++Asked < 0;

            public void ShowNotification(string title, string message, string button) => throw new NotSupportedException();
        }
    }
}
