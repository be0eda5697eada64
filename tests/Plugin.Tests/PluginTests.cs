/*
 * Plugin lifecycle tests. They check that loading registers the three payment systems and that
 * unloading unregisters them and stops cleanly. They also check that tip and fee types can't be
 * added by hand, that a card slip is printed when an order closes, and that closing the shift
 * settles each terminal.
 */
using System.Linq;
using Xunit;

namespace Plugin.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Loads_into_the_front_registers_its_payment_systems_and_unloads()
        {
            using var restaurant = new Restaurant();

            // The card, tip and fee payment systems each get their own key.
            foreach (var key in new[] { "dejavoo_card_payment", "dejavoo_tip_payment", "dejavoo_fee_payment" })
            {
                Assert.Contains("Host: registered payment system " + key, restaurant.Output);
            }

            restaurant.Front.Unload();

            Assert.Contains("Host: unregistered payment system dejavoo_card_payment", restaurant.Output);
            Assert.Contains("Plugin stopped.", restaurant.Output);
            // Neither load nor unload logged an error.
            Assert.DoesNotContain("ERROR", restaurant.Output);
        }

        [Theory]
        [InlineData("tip")]
        [InlineData("fee")]
        public void Tip_and_fee_types_refuse_manual_addition(string command)
        {
            using var restaurant = new Restaurant();

            // Tries to add a tip or fee to order 1 by hand after creating a 20 order.
            var output = restaurant.Run("order 20", command + " 1 3");

            Assert.Contains("Error: This payment type cannot be added manually.", output);
            Assert.Empty(restaurant.Order(1).Donations);
        }

        [Fact]
        public void Closing_a_card_paid_order_prints_the_card_slip_after_the_receipt()
        {
            using var restaurant = new Restaurant();
            restaurant.Run("order 25", "pay 1");
            var payment = restaurant.Order(1).Payments.Single();

            var output = restaurant.Run("close 1");

            // LastIndexOf takes the last printed document, which is the card slip printed after
            // the receipt.
            var slip = output.Substring(output.LastIndexOf("==== printed on"));
            Assert.Contains("*4242", slip);
            // The slip carries the payment item's Id as its reference.
            Assert.Contains("RefID:" + payment.Id, slip);
            Assert.Contains("Batch #1", slip);
        }

        [Fact]
        public void Closing_the_cash_shift_settles_every_terminal()
        {
            using var restaurant = new Restaurant();

            restaurant.Run("shift close");

            Assert.Contains("Settle tpn=TPN1", restaurant.ServerLog);
            Assert.Contains("Settle tpn=TPN2", restaurant.ServerLog);
            // A sale made after the settle reports batch 2, so settling moved TPN2 on from batch
            // 1.
            Assert.Equal("2", restaurant.Sale("TPN2", "KEY2", 10, "after-settle", "7").BatchNumber);
        }
    }
}
