// Stand-in of the point-of-sale front: loads a plug-in as the front does, gives it the front's
// services (operations, integration, notifications, log), keeps an in-memory restaurant and runs
// the typed commands a cashier would give, printing what the host did and what the plug-in answered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace FrontHost
{
    public class Front : IOperationService, IPluginIntegrationService, INotificationService, ILog
    {
        private const string Usage = "usage: order SUM | delivery SUM | pay N | tip N SUM | fee N SUM | close N | refund N | show N | orders | menu | press K | shift close | wait SECONDS | quit";
        private readonly object _sync = new();
        private readonly TextWriter _out;
        private readonly string _configs, _logs;
        private readonly List<Order> _orders = new();
        private readonly Restaurant _restaurant = new() { Name = "Corner Bistro", Address = "12 Harbour Street" };
        private readonly User _admin = new("Administrator");
        private readonly List<PaymentType> _types = new();
        private readonly List<DonationType> _donTypes = new();
        private readonly Dictionary<string, IPaymentProcessor> _processors = new();
        private readonly List<(string caption, Action<(IViewManager, IReceiptPrinter)> callback)> _buttons = new();
        private readonly Subject<IUser> _shiftClosing = new();
        private readonly Printer _receipt = new() { Name = "Receipt printer" }, _report = new() { Name = "Report printer" };
        private readonly PointOfSale _pos = new();
        private readonly ViewManager _vm = new();
        private IChequeTaskProcessor _chequeProcessor;
        private IFrontPlugin _plugin;
        private ResolveEventHandler _resolver;

        public Front(string configsDirectory, TextWriter output, string logsDirectory = null)
        {
            _out = TextWriter.Synchronized(output);
            _configs = Path.GetFullPath(configsDirectory);
            _logs = Path.GetFullPath(logsDirectory ?? Path.Combine(configsDirectory, "logs"));
            _types.AddRange(new PaymentType[] { new("Cash", PaymentTypeKind.Cash), new("Dejavoo Card Pay", PaymentTypeKind.External, "dejavoo_card_payment"),
                new("Credit Card Tips", PaymentTypeKind.External, "dejavoo_tip_payment"), new("CC Processing Fee", PaymentTypeKind.External, "dejavoo_fee_payment") });
            _donTypes.Add(new DonationType("Tips", _types[2]));
            _donTypes.Add(new DonationType("Processing fee", _types[3]));
        }

        /// <summary>Copies of all orders, table and delivery, in the order they were made.</summary>
        public List<Order> Orders { get { lock (_sync) return _orders.ToList(); } }

        public void Load(string pluginAssemblyPath)
        {
            var path = Path.GetFullPath(pluginAssemblyPath);
            _resolver = (sender, e) =>
            {
                var file = Path.Combine(Path.GetDirectoryName(path), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            AppDomain.CurrentDomain.AssemblyResolve += _resolver;
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Integration = this;
            PluginContext.Notifications = this;
            Type[] types;
            try { types = Assembly.LoadFrom(path).GetExportedTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var type = types.Single(t => t.IsClass && !t.IsAbstract && Implements(t, typeof(IFrontPlugin)));
            Say($"Host: loading plug-in {type.FullName} from {path}");
            try { _plugin = (IFrontPlugin)Activator.CreateInstance(type); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            Say("Host: plug-in loaded");
        }

        public void Unload()
        {
            if (_plugin == null) return;
            Say("Host: unloading the plug-in");
            _plugin.Dispose();
            _plugin = null;
            AppDomain.CurrentDomain.AssemblyResolve -= _resolver;
            Say("Host: plug-in unloaded");
        }

        /// <summary>Runs one typed command; what the host did and the plug-in's answer go to the output.</summary>
        public void Execute(string commandLine)
        {
            var a = (commandLine ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return;
            Say("> " + string.Join(" ", a));
            try
            {
                if (a[0] == "wait") Thread.Sleep(TimeSpan.FromSeconds(double.Parse(Arg(a, 1), CultureInfo.InvariantCulture)));
                else if (a[0] == "quit") Unload();
                // The plug-in is called outside the lock (its own locks may wait for its poller); the host locks each change.
                else Run(a);
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Say("Error: " + e.Message);
            }
        }

        private void Run(string[] a)
        {
            switch (a[0])
            {
                case "order":
                case "delivery":
                    var sum = Money(Arg(a, 1));
                    var n = _orders.Count + 1;
                    lock (_sync) _orders.Add(a[0] == "order" ? new Order(_sync, n, sum) : new DeliveryOrder(_sync, n, sum));
                    Say($"Host: {Kind(_orders[n - 1])} order #{n} created, sum {M(sum)}");
                    break;
                case "pay": Pay(Find(a)); break;
                case "tip": AddByHand(Find(a), "Credit Card Tips", Money(Arg(a, 2))); break;
                case "fee": AddByHand(Find(a), "CC Processing Fee", Money(Arg(a, 2))); break;
                case "close": Close(Find(a)); break;
                case "refund": Refund(Find(a)); break;
                case "show":
                    var o = Find(a);
                    Say($"Order #{o.Number} ({Kind(o)}), status {o.Status}, sum {M(o.ResultSum)}" + (o.CloseTime is DateTime t ? $", closed {t:s} by {o.Cashier.Name}" : ""));
                    foreach (var p in o.PaymentList)
                        Say($"  payment {p.Type.Name} {M(p.Sum)} {(p.IsPreliminary ? "preliminary" : "final")} data: {DataText(p.AdditionalData) ?? "(none)"}");
                    foreach (var d in o.DonationList)
                        Say($"  donation {d.DonationType.Name} ({d.Type.Name}) {M(d.Sum)}");
                    break;
                case "orders":
                    foreach (var x in _orders)
                        Say($"#{x.Number} {Kind(x)} {x.Status} sum {M(x.ResultSum)} paid {M(x.PaymentList.Sum(p => p.Sum))} donations {M(x.DonationList.Sum(p => p.Sum))}");
                    break;
                case "menu":
                    for (var i = 0; i < _buttons.Count; i++) Say($"{i + 1}. {_buttons[i].caption}");
                    break;
                case "press":
                    var k = int.Parse(Arg(a, 1));
                    if (k < 1 || k > _buttons.Count) throw new ArgumentException($"No menu button {k}.");
                    Say($"Host: pressing '{_buttons[k - 1].caption}'");
                    _buttons[k - 1].callback((_vm, _receipt));
                    Say("Host: done");
                    break;
                case "shift" when a.Length > 1 && a[1] == "close":
                    Say($"Host: the cash shift is closing (user {_admin.Name})");
                    _shiftClosing.OnNext(_admin);
                    Say("Host: cash shift closed");
                    break;
                default: Say(Usage); break;
            }
        }

        private void Pay(Order order)
        {
            var type = _types.Single(t => t.Name == "Dejavoo Card Pay");
            var processor = ProcessorOf(type);
            var owed = order.ResultSum - order.PaymentList.Sum(p => p.Sum);
            if (owed <= 0) throw Fail($"Order #{order.Number} owes nothing.");
            var data = new ExternalPaymentItemAdditionalData();
            var item = new PaymentItem { Sum = owed, PayType = type, AdditionalData = data };
            lock (_sync) order.PaymentList.Add(item);
            Host(order, $"payment '{type.Name}' {M(owed)} added; calling Pay of {type.Key}");
            try { processor.Pay(owed, order, item, Guid.NewGuid(), _pos, _admin, this, _receipt, _vm, new DataContext(data)); }
            catch
            {
                lock (_sync) order.PaymentList.Remove(item);
                Host(order, "payment taken off");
                throw;
            }
            Host(order, $"paid {M(owed)}; custom data: {data.CustomData ?? "(none)"}");
        }

        private void AddByHand(Order order, string typeName, decimal sum)
        {
            var type = _types.Single(t => t.Name == typeName);
            var processor = ProcessorOf(type);
            var data = new ExternalPaymentItemAdditionalData();
            Host(order, $"cashier adds '{type.Name}' {M(sum)}; calling CollectData of {type.Key}");
            processor.CollectData(order.Id, type.Id, _admin, _receipt, _vm, new DataContext(data));
            var donationType = _donTypes.First(d => d.PaymentTypes.Contains(type));
            lock (_sync) order.DonationList.Add(new PaymentItem { Sum = sum, PayType = type, AdditionalData = data, DonationType = donationType });
            Host(order, $"donation '{donationType.Name}' ({type.Name}) {M(sum)} added");
        }

        private void Close(Order order)
        {
            var paid = order.PaymentList.Sum(p => p.Sum);
            if (order.Status == OrderStatus.Closed) throw Fail($"Order #{order.Number} is already closed.");
            if (paid < order.ResultSum) throw Fail($"Order #{order.Number} is not paid: {M(paid)} of {M(order.ResultSum)}.");
            var task = new ChequeTask { OrderId = order.Id };
            Host(order, "asking the cheque task processor before the receipt");
            var result = _chequeProcessor?.BeforeDoCheckAction(task, _vm);
            var receipt = new XElement("left", new XElement("line"), new XElement("f2", _restaurant.Name), new XElement("left", _restaurant.Address),
                new XElement("line"), new XElement("left", $"Order #{order.Number}"), Pair("TOTAL", order.ResultSum));
            order.PaymentList.ForEach(p => receipt.Add(Pair(p.Type.Name, p.Sum)));
            order.DonationList.ForEach(d => receipt.Add(Pair(d.DonationType.Name, d.Sum)));
            receipt.Add(new XElement("line"));
            PrintDocument(_receipt, new Document { Markup = receipt });
            result?.AfterCheque?.ForEach(d => PrintDocument(_receipt, d));
            _chequeProcessor?.AfterDoCheckAction(task, _vm);
            order.Status = OrderStatus.Closed;
            order.CloseTime = DateTime.Now;
            order.Cashier = order.Waiter = _admin;
            Say($"Host: order #{order.Number} closed by {_admin.Name}");
        }

        private void Refund(Order order)
        {
            var item = order.PaymentList.FirstOrDefault(p => p.PayType.Key != null && _processors.ContainsKey(p.PayType.Key))
                ?? throw Fail($"Order #{order.Number} has no card payment.");
            var type = item.PayType;
            Host(order, $"returning '{type.Name}' {M(item.Sum)}; calling ReturnPayment of {type.Key}");
            _processors[type.Key].ReturnPayment(item.Sum, order.Id, type.Id, Guid.NewGuid(), _pos, _admin, _receipt, _vm, new DataContext((ExternalPaymentItemAdditionalData)item.AdditionalData));
            lock (_sync) order.PaymentList.Remove(item);
            Host(order, $"payment {M(item.Sum)} returned and taken off");
        }

        /// <summary>False also for a type that does not load here (under Mono, one built on WPF).</summary>
        private static bool Implements(Type type, Type contract)
        {
            try { return contract.IsAssignableFrom(type); }
            catch (TypeLoadException) { return false; }
        }

        private IPaymentProcessor ProcessorOf(PaymentType type) => type.Key != null && _processors.TryGetValue(type.Key, out var p)
            ? p : throw Fail($"No payment system is registered for '{type.Name}'.");
        private static string DataText(object data) =>
            data is ExternalPaymentItemAdditionalData e ? e.CustomData : data is CardPaymentItemAdditionalData c ? c.CardNumber : data as string;
        private Order Find(string[] a) => _orders.FirstOrDefault(o => o.Number.ToString() == Arg(a, 1)) ?? throw new ArgumentException($"No order #{a[1]}.");
        private static XElement Pair(string left, decimal sum) => new XElement("pair", new XAttribute("left", left), new XAttribute("right", M(sum)));
        private static string Arg(string[] a, int i) => i < a.Length ? a[i] : throw new ArgumentException(Usage);
        private static decimal Money(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);
        private static string M(decimal sum) => sum.ToString("0.00", CultureInfo.InvariantCulture);
        private static string Kind(Order order) => order is IDeliveryOrder ? "delivery" : "table";
        private void Say(string text) => _out.WriteLine(text);
        private void Host(IOrder order, string text) => Say($"Host: order #{order.Number}: {text}");
        private static Exception Fail(string message) => new InvalidOperationException(message);

        void ILog.Error(string message, Exception e) => Say($"[plug-in log] ERROR {message}" + (e == null ? "" : $" ({e.GetType().Name}: {e.Message})"));
        void ILog.Warn(string message) => Say("[plug-in log] WARN " + message);
        void ILog.Info(string message) => Say("[plug-in log] INFO " + message);

        IObservable<IUser> INotificationService.CashShiftClosing => _shiftClosing;
        string IPluginIntegrationService.GetConfigsDirectoryPath() => _configs;
        string IPluginIntegrationService.GetLogsDirectoryPath() => _logs;

        IDisposable IPluginIntegrationService.RegisterPaymentSystem(IPaymentProcessor processor)
        {
            var key = processor.PaymentSystemKey;
            return Register($"payment system {key} ({processor.PaymentSystemName})", () => _processors[key] = processor, () => _processors.Remove(key));
        }

        IDisposable IPluginIntegrationService.RegisterChequeTaskProcessor(IChequeTaskProcessor processor) =>
            Register("cheque task processor " + processor.GetType().Name, () => _chequeProcessor = processor, () => _chequeProcessor = null);

        IDisposable IPluginIntegrationService.AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            var button = (caption, callback);
            return Register("menu button " + caption, () => _buttons.Add(button), () => _buttons.Remove(button));
        }

        private IDisposable Register(string what, Action add, Action remove)
        {
            lock (_sync) add();
            Say("Host: registered " + what);
            return new Unregister(() => { lock (_sync) remove(); Say("Host: unregistered " + what); });
        }

        /// <summary>
        /// Any PIN authenticates as the administrator in this stub, unlike the real front, which
        /// checks the PIN against its users and refuses an unknown one.
        /// </summary>
        ICredentials IOperationService.AuthenticateByPin(string pin) => _admin;
        IUser IOperationService.GetCurrentUser() => _admin;
        bool IOperationService.IsAdministrator(IUser user) => user?.Id == _admin.Id;
        IRestaurant IOperationService.GetHostRestaurant() => _restaurant;

        IEnumerable<IOrder> IOperationService.GetOrders() => Orders;
        IEnumerable<IDeliveryOrder> IOperationService.GetDeliveryOrders() => Orders.OfType<IDeliveryOrder>().ToList();
        IOrder IOperationService.GetOrderById(Guid orderId) => OrderById(orderId);
        IOrder IOperationService.TryGetOrderById(Guid orderId) => Orders.FirstOrDefault(o => o.Id == orderId);

        IEnumerable<IPaymentType> IOperationService.GetPaymentTypes() => _types.ToList();
        IPaymentType IOperationService.GetPaymentTypeById(Guid id) => TypeById(id);
        string IOperationService.GetPaymentSystemKey(IPaymentType paymentType) => TypeById(paymentType.Id).Key;
        /// <summary>
        /// The order is ignored here and every donation type is returned, whereas the real front
        /// returns only the types compatible with the given order.
        /// </summary>
        IEnumerable<IDonationType> IOperationService.GetDonationTypesCompatibleWith(IOrder order) => _donTypes.ToList();

        IPaymentItem IOperationService.AddPreliminaryPaymentItem(decimal sum, PaymentItemAdditionalData data, IPaymentType paymentType, IOrder order, ICredentials credentials)
        {
            lock (_sync)
            {
                var item = new PaymentItem { Sum = sum, PayType = TypeById(paymentType.Id), IsPreliminary = true, AdditionalData = data };
                OrderById(order.Id).PaymentList.Add(item);
                Host(order, $"preliminary payment '{item.Type.Name}' {M(sum)} added");
                return item;
            }
        }

        /// <summary>
        /// The credentials are ignored in this stub, whereas the real front checks that the given
        /// user may add the donation.
        /// </summary>
        IPaymentItem IOperationService.AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType, PaymentItemAdditionalData data, bool isProcessed, decimal sum)
        {
            lock (_sync)
            {
                var type = _donTypes.FirstOrDefault(d => d.Id == donationType.Id) ?? throw new EntityNotFoundException($"Donation type {donationType.Id} not found.");
                var item = new PaymentItem { Sum = sum, PayType = TypeById(paymentType.Id), AdditionalData = data, DonationType = type };
                OrderById(order.Id).DonationList.Add(item);
                Host(order, $"donation '{type.Name}' ({item.Type.Name}) {M(sum)} added");
                return item;
            }
        }

        /// <summary>
        /// As with adding, the credentials go unchecked here, while the real front checks the
        /// user's right to delete the donation.
        /// </summary>
        void IOperationService.DeleteDonation(ICredentials credentials, IOrder order, IPaymentItem donation)
        {
            lock (_sync)
            {
                if (OrderById(order.Id).DonationList.RemoveAll(d => d.Id == donation.Id) == 0)
                    throw new EntityNotFoundException($"Donation {donation.Id} not found.");
                Host(order, $"donation '{donation.Type.Name}' {M(donation.Sum)} deleted");
            }
        }

        /// <summary>
        /// The allowDisabled flag is ignored and the one receipt printer is always returned,
        /// whereas the real front returns the configured printer or null when there is none.
        /// </summary>
        IPrinterRef IOperationService.TryGetReceiptChequePrinter(bool allowDisabled) => _receipt;
        /// <summary>
        /// No bill or document printer exists in this stub, so these give null for every order,
        /// while the real front gives the printer configured for the order when one is set up.
        /// </summary>
        IPrinterRef IOperationService.TryGetBillPrinter(IOrder order, bool allowDisabled) => null;
        IPrinterRef IOperationService.TryGetDocumentPrinter(IOrder order, bool allowDisabled) => null;
        IPrinterRef IOperationService.GetReportPrinter() => _report;
        /// <summary>
        /// Printing here never fails and throwOnError is ignored, whereas the real front throws on
        /// a printing error when throwOnError is true.
        /// </summary>
        void IOperationService.Print(IPrinterRef printer, Document document, bool throwOnError) => PrintDocument(printer, document);

        private Order OrderById(Guid id) => Orders.FirstOrDefault(o => o.Id == id) ?? throw new EntityNotFoundException($"Order {id} not found.");
        private PaymentType TypeById(Guid id) => _types.FirstOrDefault(t => t.Id == id) ?? throw new EntityNotFoundException($"Payment type {id} not found.");

        /// <summary>Prints the document's markup as plain text under a header naming the printer.</summary>
        private void PrintDocument(IPrinterRef printer, Document document)
        {
            lock (_sync)
            {
                Say($"==== printed on {printer?.Name ?? "(no printer)"} ====");
                if (document?.Markup != null) Render(document.Markup);
                Say("==== end of document ====");
            }
        }

        private void Render(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "line": Say(new string('-', 42)); return;
                case "np": Say(""); return;
                case "pair":
                    string left = (string)element.Attribute("left") ?? "", right = (string)element.Attribute("right") ?? "";
                    Say((left + new string(' ', Math.Max(1, 42 - left.Length - right.Length)) + right).TrimEnd());
                    return;
            }
            foreach (var node in element.Nodes())
            {
                if (node is XElement child) Render(child);
                else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value)) Say(text.Value.Trim());
            }
        }
    }
}
