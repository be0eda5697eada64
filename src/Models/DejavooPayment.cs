using System;

namespace Plugin.App.Models
{
    /// <summary>
    /// A card payment of a closed order, as listed on the tip adjustment screen.
    /// </summary>
    public class DejavooPayment
    {
        public decimal Amount { get; set; }

        public string CardLast4 { get; set; }

        public Guid OrderId { get; set; }

        public int OrderNumber { get; set; }

        public Guid PaymentId { get; set; }

        public decimal Tip { get; set; }

        public bool IsSelect { get; set; }
    }
}
