// Stand-in for the maker's client library of the terminal server's REST API: request bodies.
namespace Clients.Dejavoo.Models;

/// <summary>Body of Sale, Return and TipAdjust.</summary>
public class DejavooBody
{
    public DejavooBody(string tpn, string authKey, decimal amount, string referenceId, string invoiceNumber)
    {
        Tpn = tpn;
        Authkey = authKey;
        Amount = amount;
        ReferenceId = referenceId;
        InvoiceNumber = invoiceNumber;
    }

    public string Tpn { get; set; }
    public string Authkey { get; set; }
    public decimal Amount { get; set; }
    public decimal TipAmount { get; set; }
    public string ReferenceId { get; set; }
    public string InvoiceNumber { get; set; }
    public string MerchantNumber { get; set; }
}

public class StatusListBody
{
    public string Authkey { get; set; }
    public string Tpn { get; set; }
    /// <summary>1-based index of the first transaction wanted.</summary>
    public int TransactionFromIndex { get; set; }
    /// <summary>1-based index of the last transaction wanted.</summary>
    public int TransactionToIndex { get; set; }
}

public class SettleBody
{
    public string Authkey { get; set; }
    public string Tpn { get; set; }
    public string ReferenceId { get; set; }
    public string SettlementType { get; set; }
}
