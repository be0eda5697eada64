// Stand-in for the maker's client library of the terminal server's REST API: the client's settings.
namespace Clients.Dejavoo.Models.Configs;

public class DejavooClientConfig
{
    /// <summary>Base address of the terminal server, e.g. http://127.0.0.1:17070.</summary>
    public string Server { get; set; }
}
