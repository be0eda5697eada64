// Stand-in for the maker's client library of the terminal server's REST API: the client interfaces.
using Clients.Dejavoo.Models;
using RestSharp;

namespace Clients.Dejavoo.Interfaces;

/// <summary>Sends one request to the terminal server.</summary>
public interface ICommonClient
{
    /// <summary>POSTs body as JSON to {Server}/v2/Payment/{name} and reads the answer as T.</summary>
    IRestResponse<T> Post<T>(string name, object body) where T : new();
}

/// <summary>The payment commands of the terminal server.</summary>
public interface IPaymentClient
{
    IRestResponse<ResponseData> Sale(DejavooBody body);
    IRestResponse<ResponseData> Return(DejavooBody body);
    IRestResponse<ResponseData> TipAdjust(DejavooBody body);
    IRestResponse<ResponseData> Settle(SettleBody body);
    IRestResponse<StatusListResponse> StatusList(StatusListBody body);
}
