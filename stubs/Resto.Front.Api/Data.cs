// Stand-in of the front API's data types (Resto.Front.Api.Data.*): orders, payments, users,
// printers and printed documents, with the members the plug-in reads.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }

    public interface IRestaurant
    {
        string Name { get; }
        string Address { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted,
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        decimal ResultSum { get; }
        OrderStatus Status { get; }
        DateTime? CloseTime { get; }
        IUser Cashier { get; }
        IUser Waiter { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IPaymentItem> Donations { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        Card,
        External,
    }

    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public interface IDonationType
    {
        Guid Id { get; }
        string Name { get; }
        IReadOnlyList<IPaymentType> PaymentTypes { get; }
    }

    /// <summary>A payment or a donation of an order.</summary>
    public interface IPaymentItem
    {
        Guid Id { get; }
        decimal Sum { get; }
        IPaymentType Type { get; }
        bool IsPreliminary { get; }
        /// <summary>A <see cref="PaymentItemAdditionalData"/>, or null.</summary>
        object AdditionalData { get; }
    }

    public abstract class PaymentItemAdditionalData
    {
    }

    public class ExternalPaymentItemAdditionalData : PaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }

    public class CardPaymentItemAdditionalData : PaymentItemAdditionalData
    {
        public string CardNumber { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface IPrinterRef
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    /// <summary>A printable document in the front's markup (XML elements such as left, line, pair, f2, np).</summary>
    public class Document
    {
        public XElement Markup { get; set; }
    }

    public class BeforeDoCheckActionResult
    {
        /// <summary>Documents the front prints after the cheque.</summary>
        public List<Document> AfterCheque { get; set; } = new List<Document>();
    }
}
