/*
 * Checks that a terminal sale whose invoice names a delivery order is added to that order once, as
 * a preliminary payment with donations.
 */
using System.Linq;
using Xunit;

namespace Plugin.Tests
{
    public class RemotePayTests
    {
        [Fact]
        public void A_sale_taken_on_a_terminal_for_a_delivery_order_is_added_to_it_once()
        {
            using var restaurant = new Restaurant();
            restaurant.Run("delivery 30");
            restaurant.Sale("TPN2", "KEY2", 30, "courier-1", "1", 5);
            // Invoice 99 names no order, so this sale must not show up in order 1.
            restaurant.Sale("TPN2", "KEY2", 12, "courier-2", "99");

            Assert.True(Restaurant.Eventually(() => restaurant.Order(1).Payments.Any(), 10));
            restaurant.Run("wait 4");

            var order = restaurant.Order(1);
            var payment = order.Payments.Single();
            Assert.True(payment.IsPreliminary);
            Assert.Equal(30m, payment.Sum);
            Assert.Contains("\"ReferenceId\":\"courier-1\"", Restaurant.CustomData(payment));
            // 0.9 is 3% of 30, the fee percent the server starts with.
            Assert.Equal(new[] { 5m, 0.9m }, order.Donations.Select(donation => donation.Sum));
        }
    }
}
