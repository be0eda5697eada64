/*
 * Handles the tip payment type the same way the fee processor handles fees. Its only check is in
 * CollectData, which refuses the payment when the payment data context holds no custom data. Every
 * other callback writes one log entry and returns, and CanPaySilently and
 * OnPreliminaryPaymentEditing both return false. Only a logger is injected, so no terminal or
 * printer is reached from this class. The callbacks are declared in their own order, and none
 * depends on another having run first.
 */
using Plugin.Sdk.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;
using System;

namespace Plugin.App.Processors
{
    [Precreation]
    public sealed class DejavooTipPaymentProcessor : IPaymentProcessor
    {
        private readonly ILogger _logger;

        /// <summary>
        /// The static key and name serve callers without an instance; the instance properties
        /// return the same values.
        /// </summary>
        public static string SystemKey => "dejavoo_tip_payment";

        public static string SystemName => "Dejavoo Tip Pay";

        public string PaymentSystemKey => SystemKey;

        public string PaymentSystemName => SystemName;

        public DejavooTipPaymentProcessor(ILogger logger)
        {
            _logger = logger;
        }

        #region public members

        /// <summary>
        /// Only logs; emergency cancellation leaves tip payments untouched.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
                IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPayment));
        }

        /// <summary>
        /// Only logs; CanPaySilently below returns false for every input.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
                IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(PaySilently));
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPaymentSilently));
        }

        /// <summary>
        /// Only logs the call, so no tip amount is charged by this method.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem,
            Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(Pay));
        }

        /// <summary>
        /// Only logs; a tip is not refunded here.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(ReturnPayment));
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
                    IReceiptPrinter printer, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(ReturnPaymentWithoutOrder));
        }

        /// <summary>
        /// Always false, whatever the sum or order.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(CanPaySilently));

            return false;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // The custom data is not parsed, only tested for being null, empty or whitespace.
                var customData = context.GetCustomData();

                // Example: "" or "  " throws the rejection below, while any non-blank value lets
                // the tip payment through.
                if (string.IsNullOrWhiteSpace(customData))
                {
                    throw new PaymentActionFailedException("This payment type cannot be added manually.");
                }
            }
            catch (PaymentActionFailedException)
            {
                // Passed on unchanged so the cashier-facing message is not replaced by the general
                // handler.
                throw;
            }
            catch (Exception e)
            {
                // Other exceptions go to the static Log logger and are swallowed, so CollectData
                // completes without error in that case.
                Log.Error(e, e.Message);
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations,
                    IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPaymentAdded));
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
                IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Logs and returns false for every payment.
            _logger.Information("Call {MethodName}", nameof(OnPreliminaryPaymentEditing));

            return false;
        }

        #endregion


    }
}
