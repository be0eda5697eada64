// Stand-in of the front's in-memory restaurant data: users, payment and donation types, orders and
// their payment items, printers, and the small objects the front hands to a plug-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace FrontHost
{
    /// <summary>A table order; <see cref="Payments"/> and <see cref="Donations"/> return copies.</summary>
    public class Order : IOrder
    {
        private readonly object _sync;
        internal readonly List<PaymentItem> PaymentList = new List<PaymentItem>(), DonationList = new List<PaymentItem>();
        internal Order(object sync, int number, decimal sum) { _sync = sync; Number = number; ResultSum = sum; }
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; }
        public decimal ResultSum { get; }
        public OrderStatus Status { get; internal set; }
        public DateTime? CloseTime { get; internal set; }
        public IUser Cashier { get; internal set; }
        public IUser Waiter { get; internal set; }
        public IReadOnlyList<IPaymentItem> Payments { get { lock (_sync) return PaymentList.ToList<IPaymentItem>(); } }
        public IReadOnlyList<IPaymentItem> Donations { get { lock (_sync) return DonationList.ToList<IPaymentItem>(); } }
    }

    internal class DeliveryOrder : Order, IDeliveryOrder
    {
        internal DeliveryOrder(object sync, int number, decimal sum) : base(sync, number, sum) { }
    }

    internal class PaymentItem : IPaymentItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public decimal Sum { get; set; }
        public IPaymentType Type => PayType;
        public PaymentType PayType { get; set; }
        public bool IsPreliminary { get; set; }
        public object AdditionalData { get; set; }
        public DonationType DonationType { get; set; }
    }

    internal class PaymentType : IPaymentType
    {
        public PaymentType(string name, PaymentTypeKind kind, string key = null) { Name = name; Kind = kind; Key = key; }
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public PaymentTypeKind Kind { get; }
        public string Key { get; }
    }

    internal class DonationType : IDonationType
    {
        public DonationType(string name, IPaymentType type) { Name = name; PaymentTypes = new[] { type }; }
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public IReadOnlyList<IPaymentType> PaymentTypes { get; }
    }

    /// <summary>A user; the user is also the credentials a sign-in gives.</summary>
    internal class User : IUser, ICredentials
    {
        public User(string name) => Name = name;
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
    }

    internal class Restaurant : IRestaurant { public string Name { get; set; } public string Address { get; set; } }
    internal class Printer : IPrinterRef, IReceiptPrinter { public string Name { get; set; } }
    internal class ChequeTask : IChequeTask { public Guid? OrderId { get; set; } }
    internal class PointOfSale : IPointOfSale { }
    internal class ViewManager : IViewManager { }

    /// <summary>The custom data of one payment item, kept in its external additional data.</summary>
    internal class DataContext : IPaymentDataContext
    {
        private readonly ExternalPaymentItemAdditionalData _data;
        public DataContext(ExternalPaymentItemAdditionalData data) => _data = data;
        public string GetCustomData() => _data.CustomData;
        public void SetCustomData(string data) => _data.CustomData = data;
    }

    internal class Unregister : IDisposable
    {
        private Action _action;
        public Unregister(Action action) => _action = action;
        public void Dispose() { _action?.Invoke(); _action = null; }
    }

    internal class Subject<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_observers) _observers.Add(observer);
            return new Unregister(() => { lock (_observers) _observers.Remove(observer); });
        }

        public void OnNext(T value)
        {
            IObserver<T>[] all;
            lock (_observers) all = _observers.ToArray();
            foreach (var observer in all) observer.OnNext(value);
        }
    }
}
