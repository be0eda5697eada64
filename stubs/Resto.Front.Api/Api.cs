// Stand-in of the point-of-sale front's API (Resto.Front.Api): the plug-in entry contract, the
// context the front sets before it loads a plug-in, and the services a plug-in talks to. Written
// from the calls the plug-in makes; the front stand-in (stubs/FrontHost) implements it.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>The class of a plug-in's assembly that the front constructs on load and disposes on unload.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Error(string message, Exception exception = null);
        void Warn(string message);
        void Info(string message);
    }

    /// <summary>Set by the front before the plug-in is constructed.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
        public static INotificationService Notifications { get; set; }
    }

    public interface INotificationService
    {
        /// <summary>Raised with the closing user when the cash shift is about to close.</summary>
        IObservable<IUser> CashShiftClosing { get; }
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
        string GetLogsDirectoryPath();
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IUser GetCurrentUser();
        bool IsAdministrator(IUser user);
        IRestaurant GetHostRestaurant();

        IEnumerable<IOrder> GetOrders();
        IEnumerable<IDeliveryOrder> GetDeliveryOrders();
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);

        IEnumerable<IPaymentType> GetPaymentTypes();
        IPaymentType GetPaymentTypeById(Guid paymentTypeId);
        string GetPaymentSystemKey(IPaymentType paymentType);
        IEnumerable<IDonationType> GetDonationTypesCompatibleWith(IOrder order);

        IPaymentItem AddPreliminaryPaymentItem(decimal sum, PaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials);
        IPaymentItem AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType, PaymentItemAdditionalData additionalData, bool isProcessed, decimal sum);
        void DeleteDonation(ICredentials credentials, IOrder order, IPaymentItem donation);

        IPrinterRef TryGetReceiptChequePrinter(bool allowDisabled);
        IPrinterRef TryGetBillPrinter(IOrder order, bool allowDisabled);
        IPrinterRef TryGetDocumentPrinter(IOrder order, bool allowDisabled);
        IPrinterRef GetReportPrinter();
        void Print(IPrinterRef printer, Document document, bool throwOnError);
    }

    /// <summary>Custom data that the front keeps on a payment item for its payment system.</summary>
    public interface IPaymentDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
    }

    public interface IReceiptPrinter
    {
    }

    /// <summary>An external payment system; the front calls it for payments of types bound to its key.</summary>
    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }

        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }

    public interface IChequeTask
    {
        Guid? OrderId { get; }
    }

    /// <summary>Asked by the front around each cheque it prints.</summary>
    public interface IChequeTaskProcessor
    {
        BeforeDoCheckActionResult BeforeDoCheckAction(IChequeTask chequeTask, IViewManager viewManager);
        void AfterDoCheckAction(IChequeTask chequeTask, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Extensions
{
    using System.Linq;

    public static class OperationServiceExtensions
    {
        public static IDeliveryOrder TryGetDeliveryOrderById(this IOperationService operationService, Guid orderId) =>
            operationService.GetDeliveryOrders().FirstOrDefault(order => order.Id == orderId);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }

    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message) { }
    }

    public class EntityModifiedException : Exception
    {
        public EntityModifiedException(string message) : base(message) { }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }
}
