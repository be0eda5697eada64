/*
 * Card payment tests. Each test builds a Restaurant harness, which the using statement disposes,
 * and drives it with text commands through Run. It then checks three things: the text the commands
 * printed, the log of requests the terminal server received, and the payments and donations left
 * on the order. The order is addressed as number 1 both in the commands and in Order(1).
 */
using System.Linq;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Xunit;

namespace Plugin.Tests
{
    public class CardPaymentTests
    {
        [Fact]
        public void Pay_sends_a_sale_to_the_main_terminal_and_adds_its_tip_and_fee()
        {
            using var restaurant = new Restaurant();

            restaurant.Run("order 25", "pay 1");

            var order = restaurant.Order(1);
            var payment = order.Payments.Single();
            // The payment item keeps the sale as DejavooPayData JSON, and its ReferenceId is the
            // payment item's own Id, which ties the terminal sale to the front's payment.
            var data = Restaurant.CustomData(payment).GetObjectFromJson<DejavooPayData>();
            Assert.Equal(25m, payment.Sum);
            Assert.Equal("4242", data.Last4);
            Assert.Equal(payment.Id.ToString(), data.ReferenceId);
            Assert.Equal("TPN1", data.CreateBody.Tpn);
            // Assert.Equal compares the sequences in order, so the tip must come before the fee.
            Assert.Equal(new[] { ("Credit Card Tips", 2.5m), ("CC Processing Fee", 0.75m) },
                order.Donations.Select(donation => (donation.Type.Name, donation.Sum)));
        }

        [Fact]
        public void Refund_returns_the_sale_and_removes_its_tip_and_fee()
        {
            using var restaurant = new Restaurant();
            restaurant.Run("order 25", "pay 1");

            var output = restaurant.Run("refund 1");

            Assert.Contains("returned and taken off", output);
            // ServerLog shows that a Return request reached the terminal server for the main
            // terminal, TPN1.
            Assert.Contains("Return tpn=TPN1", restaurant.ServerLog);
            Assert.Empty(restaurant.Order(1).Payments);
            Assert.Empty(restaurant.Order(1).Donations);
        }

        [Fact]
        public void A_partial_approval_is_returned_at_once_and_the_payment_fails()
        {
            // A null terminal list still leaves TPN1 in use, as the assertions below show. The
            // extra arguments set a balance of 10, which is below the order's 25.
            using var restaurant = new Restaurant(null, "--balance", "10");

            var output = restaurant.Run("order 25", "pay 1");

            Assert.Contains("Error: Failed to make a payment through the payment terminal. (Only partial payment available).", output);
            // The return is for exactly the 10 that was approved, not the 25 asked for.
            Assert.Matches("Return tpn=TPN1 ref=\\S+ amount=10 status=0000", restaurant.ServerLog);
            // The return of the partial sale succeeded, so no failed-return message appears.
            Assert.DoesNotContain("could not be returned", output);
            Assert.Empty(restaurant.Order(1).Payments);
            Assert.Empty(restaurant.Order(1).Donations);
        }

        [Theory]
        [InlineData("WRONG", "100", "Unknown terminal or wrong auth key")]
        [InlineData("KEY1", "0", "Insufficient funds")]
        public void A_refused_sale_fails_with_the_terminal_message_and_an_error_slip(string authKey, string balance, string message)
        {
            // The two cases differ only in the auth key or the balance, and each one expects the
            // terminal's own message.
            using var restaurant = new Restaurant(new[] { Restaurant.Terminal("TPN1", authKey, true) }, "--balance", balance);

            var output = restaurant.Run("order 25", "pay 1");

            Assert.Contains("==== printed on", output);
            // The carriage returns are removed so the two-line message matches whatever newline
            // the output uses.
            Assert.Contains($"Error: Failed to make a payment through the payment terminal.\n{message}.", output.Replace("\r", ""));
            Assert.Empty(restaurant.Order(1).Payments);
        }

        [Fact]
        public void Without_a_main_terminal_nothing_is_sent()
        {
            // The only terminal has false as its third argument, so there is no main terminal.
            using var restaurant = new Restaurant(new[] { Restaurant.Terminal("TPN2", "KEY2", false) });

            var output = restaurant.Run("order 25", "pay 1");

            Assert.Contains("Error: The payment terminal is not configured.", output);
            // No Sale request reached the server.
            Assert.DoesNotContain("Sale", restaurant.ServerLog);
            Assert.Empty(restaurant.Order(1).Payments);
        }
    }
}
