using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Autofac;
using Clients.Dejavoo.Clients;
using Clients.Dejavoo.Models;
using Clients.Dejavoo.Models.Configs;
using DejavooServer;
using FrontHost;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Models;
using Resto.Front.Api.Data.Payments;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    /// <summary>
    /// The terminal server stand-in on a free loopback port with terminals TPN1 and TPN2, and the
    /// front stand-in with the plug-in loaded, configured for that server.
    /// </summary>
    public sealed class Restaurant : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly StringWriter _serverLog = new StringWriter();

        public Restaurant(DejavooTerminal[] terminals = null, params string[] serverArgs)
        {
            Server = StartServer(new[] { "--terminal", "TPN1:KEY1", "--terminal", "TPN2:KEY2", "--card", "VISA:4242", "--tip-percent", "10", "--fee-percent", "3" }
                .Concat(serverArgs).ToArray());
            Server.Log = TextWriter.Synchronized(_serverLog);
            Directory.CreateDirectory(Configs);
            File.WriteAllText(Path.Combine(Configs, "dejavoo_config.xml"),
                $"<DejavooConfig><Server>{Server.Url}</Server><Terminals>" +
                string.Concat((terminals ?? new[] { Terminal("TPN1", "KEY1", true), Terminal("TPN2", "KEY2", false) })
                    .Select(t => $"<DejavooTerminal><Tpn>{t.Tpn}</Tpn><AuthKey>{t.AuthKey}</AuthKey><IsMain>{(t.IsMain ? "true" : "false")}</IsMain></DejavooTerminal>")) +
                "</Terminals></DejavooConfig>");

            // LazyCache's default provider is shared by the process; the front runs one plug-in at a
            // time, so each restaurant starts with an empty one.
            CachingService.DefaultCacheProvider = new Lazy<ICacheProvider>(() => new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
            Front = new Front(Configs, TextWriter.Synchronized(_output));
            Front.Load(typeof(EntryPoint).Assembly.Location);
        }

        public TerminalServer Server { get; }

        public Front Front { get; }

        public string Configs { get; } = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid());

        public string Output => _output.ToString();

        public string ServerLog => _serverLog.ToString();

        public static DejavooTerminal Terminal(string tpn, string authKey, bool isMain) => new DejavooTerminal { Tpn = tpn, AuthKey = authKey, IsMain = isMain };

        public static TerminalServer StartServer(params string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new TerminalServer(new[] { "--port", port.ToString() }.Concat(args).ToArray()) { Log = TextWriter.Null };
            server.Start();
            return server;
        }

        /// <summary>Runs typed commands in the front and returns what they printed.</summary>
        public string Run(params string[] commands)
        {
            var start = Output.Length;
            foreach (var command in commands)
            {
                Front.Execute(command);
            }

            return Output.Substring(start);
        }

        public Order Order(int number) => Front.Orders.Single(order => order.Number == number);

        public static string CustomData(IPaymentItem item) => ((ExternalPaymentItemAdditionalData)item.AdditionalData).CustomData;

        /// <summary>The plug-in's own service, from the container it built.</summary>
        public T Resolve<T>() => Sdk.Wpf.PluginContext.Container.Resolve<T>();

        /// <summary>A sale posted by another client, as a courier's terminal does.</summary>
        public ResponseData Sale(string tpn, string authKey, decimal amount, string referenceId, string invoice, decimal tip = 0) =>
            new PaymentClient(new CommonClient(() => new DejavooClientConfig { Server = Server.Url }))
                .Sale(new DejavooBody(tpn, authKey, amount, referenceId, invoice) { TipAmount = tip }).Data;

        /// <summary>Waits until the condition holds, at most the given seconds.</summary>
        public static bool Eventually(Func<bool> condition, double seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }

            return condition();
        }

        public void Dispose()
        {
            Front.Unload();
            Server.Dispose();
            Directory.Delete(Configs, true);
        }
    }
}
