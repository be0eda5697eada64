// Stand-in for the payment-terminal server: the command line. Parses the options, starts the
// server on 127.0.0.1 and runs until the process is killed.
using System.Threading;

namespace DejavooServer;

public static class Program
{
    public static void Main(string[] args)
    {
        var server = new TerminalServer(ServerOptions.Parse(args));
        server.Start();
        Thread.Sleep(Timeout.Infinite);
    }
}
