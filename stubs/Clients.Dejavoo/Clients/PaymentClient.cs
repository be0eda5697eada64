// Stand-in for the maker's client library of the terminal server's REST API: the payment commands.
using Clients.Dejavoo.Interfaces;
using Clients.Dejavoo.Models;
using RestSharp;

namespace Clients.Dejavoo.Clients;

public class PaymentClient : IPaymentClient
{
    private readonly ICommonClient _common;

    public PaymentClient(ICommonClient common)
    {
        _common = common;
    }

    public IRestResponse<ResponseData> Sale(DejavooBody body) => _common.Post<ResponseData>("Sale", body);

    public IRestResponse<ResponseData> Return(DejavooBody body) => _common.Post<ResponseData>("Return", body);

    public IRestResponse<ResponseData> TipAdjust(DejavooBody body) => _common.Post<ResponseData>("TipAdjust", body);

    public IRestResponse<ResponseData> Settle(SettleBody body) => _common.Post<ResponseData>("Settle", body);

    public IRestResponse<StatusListResponse> StatusList(StatusListBody body) => _common.Post<StatusListResponse>("StatusList", body);
}
