using Clients.Dejavoo.Models;

namespace Plugin.App.Models
{
    /// <summary>
    /// What the terminal answered for a sale, kept as JSON in the payment's additional data and in
    /// its tip and fee donations. CreateBody is the sale request, sent again for returns and tip
    /// adjustments.
    /// </summary>
    public class DejavooPayData
    {
        public decimal Amount { get; set; }

        public decimal Tip { get; set; }

        public decimal Fee { get; set; }

        public string Last4 { get; set; }

        public string CardType { get; set; }

        public string AuthCode { get; set; }

        public string BatchNumber { get; set; }

        public string PaymentType { get; set; }

        public string ReferenceId { get; set; }

        public string TransactionNumber { get; set; }

        public DejavooBody CreateBody { get; set; }
    }
}
