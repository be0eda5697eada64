// Stand-in for the payment-terminal server (it commands card terminals): answers the REST API
// POST /v2/Payment/{Sale,Return,TipAdjust,Settle,StatusList} on 127.0.0.1 and plays the terminals,
// keeping each terminal's sales, returns and batch number in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DejavooServer;

public class TerminalServer : IDisposable
{
    private class Terminal
    {
        public int Batch = 1;
        public readonly List<JObject> Sales = new List<JObject>();
        public readonly List<JObject> Returns = new List<JObject>();
    }

    private readonly ServerOptions _o;
    /// <summary>
    /// Terminal state lives only in this dictionary, so batch numbers, sales and returns start over
    /// whenever this stub restarts, unlike real terminals, which keep their open batch.
    /// </summary>
    private readonly Dictionary<string, Terminal> _terminals = new Dictionary<string, Terminal>();
    private readonly HttpListener _listener = new HttpListener();
    private readonly Random _random = new Random();

    public TerminalServer(ServerOptions options)
    {
        _o = options;
        Url = $"http://127.0.0.1:{options.Port}/";
        _listener.Prefixes.Add(Url);
    }

    public TerminalServer(params string[] args) : this(ServerOptions.Parse(args))
    {
    }

    /// <summary>Base address, e.g. http://127.0.0.1:17070/.</summary>
    public string Url { get; }

    /// <summary>Where the request lines go; the console unless the starter says otherwise.</summary>
    public TextWriter Log { get; set; } = Console.Out;

    public void Start()
    {
        _listener.Start();
        new Thread(Loop) { IsBackground = true }.Start();
        Log.WriteLine($"Terminal server listening on {Url} (terminals: {string.Join(", ", _o.Terminals.Keys)})");
    }

    public void Stop()
    {
        if (_listener.IsListening) _listener.Stop();
    }

    public void Dispose()
    {
        Stop();
        _listener.Close();
    }

    private void Loop()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = _listener.GetContext(); }
            catch (Exception) { return; }

            var status = 200;
            string answer;
            try
            {
                var name = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                name = name.StartsWith("/v2/Payment/", StringComparison.OrdinalIgnoreCase) ? name.Substring(12) : "";
                string text;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
                var result = Handle(name, JObject.Parse(text));
                if (result == null) { status = 404; answer = "{}"; }
                else answer = result.ToString(Formatting.None);
            }
            catch (Exception e)
            {
                status = 400;
                answer = new JObject { ["Error"] = e.Message }.ToString(Formatting.None);
            }

            var bytes = Encoding.UTF8.GetBytes(answer);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    private JObject Handle(string name, JObject req)
    {
        var tpn = (string)req["Tpn"];
        var refId = (string)req["ReferenceId"];
        var amount = (decimal?)req["Amount"] ?? 0m;
        var tip = (decimal?)req["TipAmount"] ?? 0m;
        JObject answer;

        if (!new[] { "Sale", "Return", "TipAdjust", "Settle", "StatusList" }.Contains(name, StringComparer.OrdinalIgnoreCase))
            return null;

        if (tpn == null || !_o.Terminals.TryGetValue(tpn, out var key) || key != (string)req["Authkey"])
        {
            answer = new JObject { ["GeneralResponse"] = General("0002", "DECLINED", "Unknown terminal or wrong auth key") };
            Print(name, tpn, refId, amount, answer, "-");
            return answer;
        }

        if (!_terminals.TryGetValue(tpn, out var t)) _terminals[tpn] = t = new Terminal();

        switch (name.ToLowerInvariant())
        {
            case "sale":
                var code = "0000";
                var general = General(code, "APPROVED", "Approved");
                if (_o.Balance is decimal balance && amount > balance)
                {
                    if (balance > 0)
                    {
                        amount = balance;
                        general = General(code = "0001", "PARTIAL APPROVAL", "Partially approved: the card balance covers " + balance);
                    }
                    else general = General(code = "0005", "DECLINED", "Insufficient funds");
                }
                if (tip <= 0) tip = Math.Round(amount * _o.TipPercent / 100, 2, MidpointRounding.AwayFromZero);
                var fee = Math.Round(amount * _o.FeePercent / 100, 2, MidpointRounding.AwayFromZero);
                if (code == "0005") tip = fee = 0;
                answer = Transaction(req, general, amount, tip, fee, t.Sales.Count + 1, t.Batch);
                t.Sales.Add(answer);
                break;

            case "return":
                answer = Transaction(req, General("0000", "APPROVED", "Approved"), amount, tip, 0, t.Returns.Count + 1, t.Batch);
                t.Returns.Add(answer);
                break;

            case "tipadjust":
                var sale = t.Sales.LastOrDefault(s => (string)s["ReferenceId"] == refId && refId != null);
                if (sale == null)
                {
                    answer = new JObject { ["GeneralResponse"] = General("0003", "DECLINED", "Transaction not found") };
                    break;
                }
                sale["Amounts"]["TipAmount"] = tip;
                answer = (JObject)sale.DeepClone();
                answer["GeneralResponse"] = General("0000", "APPROVED", "Approved");
                amount = (decimal)sale["Amounts"]["Amount"];
                break;

            // Settle in this stub is always approved and only advances the batch counter, whereas
            // a real settlement sends the batch on for processing and can be refused.
            case "settle":
                answer = new JObject
                {
                    ["GeneralResponse"] = General("0000", "APPROVED", "Batch " + t.Batch + " closed"),
                    ["ReferenceId"] = refId,
                    ["BatchNumber"] = t.Batch.ToString(),
                };
                t.Batch++;
                break;

            default: // statuslist
                var from = (int?)req["TransactionFromIndex"] ?? 1;
                var to = (int?)req["TransactionToIndex"] ?? int.MaxValue;
                answer = new JObject
                {
                    ["GeneralResponse"] = General("0000", "APPROVED", "Approved"),
                    ["Transactions"] = new JArray(t.Sales.Where((s, i) => i + 1 >= from && i + 1 <= to)),
                };
                break;
        }

        Print(name, tpn, refId, amount, answer, (string)answer["BatchNumber"] ?? t.Batch.ToString());
        return answer;
    }

    /// <summary>
    /// Every transaction here carries the card from the --card option and a random six-digit auth
    /// code, whereas a real terminal reports the card actually presented and the authorization code
    /// given by the approval.
    /// </summary>
    private JObject Transaction(JObject req, JObject general, decimal amount, decimal tip, decimal fee, int number, int batch) => new JObject
    {
        ["GeneralResponse"] = general,
        ["Amounts"] = new JObject { ["Amount"] = amount, ["TipAmount"] = tip, ["FeeAmount"] = fee },
        ["CardData"] = new JObject { ["CardType"] = _o.CardType, ["Last4"] = _o.Last4 },
        ["AuthCode"] = (string)general["StatusCode"] == "0005" ? "" : _random.Next(100000, 1000000).ToString(),
        ["BatchNumber"] = batch.ToString(),
        ["PaymentType"] = "Credit",
        ["ReferenceId"] = req["ReferenceId"],
        ["InvoiceNumber"] = req["InvoiceNumber"],
        ["TransactionNumber"] = number.ToString(),
    };

    private static JObject General(string code, string message, string detail) =>
        new JObject { ["StatusCode"] = code, ["Message"] = message, ["DetailedMessage"] = detail };

    private void Print(string name, string tpn, string refId, decimal amount, JObject answer, string batch) =>
        Log.WriteLine($"{DateTime.Now:HH:mm:ss} {name} tpn={tpn} ref={refId} amount={amount} status={answer["GeneralResponse"]?["StatusCode"]} batch={batch}");
}
