// Stand-in for the maker's client library of the terminal server's REST API: answers.
using System.Collections.Generic;

namespace Clients.Dejavoo.Models;

/// <summary>Status of an answer: "0000" approved, "0001" partially approved, others not approved.</summary>
public class GeneralResponse
{
    public string StatusCode { get; set; }
    public string Message { get; set; }
    public string DetailedMessage { get; set; }
}

public class AmountsData
{
    public decimal Amount { get; set; }
    public decimal TipAmount { get; set; }
    public decimal FeeAmount { get; set; }
}

public class CardData
{
    public string CardType { get; set; }
    public string Last4 { get; set; }
}

/// <summary>One transaction as the terminal server reports it.</summary>
public class ResponseData
{
    public GeneralResponse GeneralResponse { get; set; }
    public AmountsData Amounts { get; set; }
    public CardData CardData { get; set; }
    public string AuthCode { get; set; }
    public string BatchNumber { get; set; }
    public string PaymentType { get; set; }
    public string ReferenceId { get; set; }
    public string InvoiceNumber { get; set; }
    public string TransactionNumber { get; set; }
}

public class StatusListResponse
{
    public GeneralResponse GeneralResponse { get; set; }
    public List<ResponseData> Transactions { get; set; }
}
