// Stand-in for the payment-terminal server: its settings, read from the command line.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DejavooServer;

public class ServerOptions
{
    public int Port { get; set; } = 17070;
    /// <summary>Known terminals: TPN to auth key.</summary>
    public Dictionary<string, string> Terminals { get; } = new Dictionary<string, string>();
    public string CardType { get; set; } = "VISA";
    public string Last4 { get; set; } = "1111";
    public decimal TipPercent { get; set; }
    public decimal FeePercent { get; set; }
    /// <summary>Balance of the presented card; null means unlimited.</summary>
    public decimal? Balance { get; set; }

    /// <summary>
    /// Reads --port N, --terminal TPN:AUTHKEY (repeatable), --card TYPE:LAST4, --tip-percent P,
    /// --fee-percent P, --balance AMOUNT.
    /// </summary>
    public static ServerOptions Parse(string[] args)
    {
        var o = new ServerOptions();
        for (var i = 0; i < args.Length; i++)
        {
            var value = i + 1 < args.Length ? args[++i] : throw new ArgumentException("Missing value for " + args[i]);
            var pair = value.Split(new[] { ':' }, 2);
            switch (args[i - 1])
            {
                case "--port": o.Port = int.Parse(value); break;
                case "--terminal": o.Terminals[pair[0]] = pair.Length > 1 ? pair[1] : ""; break;
                case "--card": o.CardType = pair[0]; o.Last4 = pair.Length > 1 ? pair[1] : ""; break;
                case "--tip-percent": o.TipPercent = Dec(value); break;
                case "--fee-percent": o.FeePercent = Dec(value); break;
                case "--balance": o.Balance = Dec(value); break;
                default: throw new ArgumentException("Unknown option " + args[i - 1]);
            }
        }
        return o;
    }

    private static decimal Dec(string s) => decimal.Parse(s, CultureInfo.InvariantCulture);
}
