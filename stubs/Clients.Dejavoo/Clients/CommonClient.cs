// Stand-in for the maker's client library of the terminal server's REST API: the HTTP part.
using System;
using Clients.Dejavoo.Interfaces;
using Clients.Dejavoo.Models.Configs;
using RestSharp;

namespace Clients.Dejavoo.Clients;

public class CommonClient : ICommonClient
{
    private readonly Func<DejavooClientConfig> _config;

    /// <param name="config">Asked on each request, so a changed server address takes effect at once.</param>
    public CommonClient(Func<DejavooClientConfig> config)
    {
        _config = config;
    }

    public IRestResponse<T> Post<T>(string name, object body) where T : new()
    {
        var client = new RestClient(_config().Server.TrimEnd('/'));
        var request = new RestRequest("v2/Payment/" + name, Method.POST);
        request.AddJsonBody(body);
        return client.Execute<T>(request);
    }
}
