/*
 * Handles the card payment type. Pay and ReturnPayment hand order data and the payment data
 * context to the injected terminal service. Every other callback only writes a log entry,
 * returning false where a bool is required. Both active paths share one error policy: a
 * PaymentActionFailedException passes through untouched. Any other exception is logged, printed as
 * a short slip through the print service, and rethrown as a PaymentActionFailedException carrying
 * the same message. The injected services sit in readonly fields set once by the constructor.
 */
using Plugin.App.Interfaces;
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
using System.Windows;

namespace Plugin.App.Processors
{
    [Precreation]
    public sealed class DejavooCardPaymentProcessor : IPaymentProcessor
    {
        private readonly ILogger _logger;
        private readonly ICredentials _credentials;
        private readonly IDejavooTerminalService _terminalService;
        private readonly IDejavooPrintService _printService;

        /// <summary>
        /// The static key and name can be read without an instance; the instance properties below
        /// return the same values.
        /// </summary>
        public static string SystemKey => "dejavoo_card_payment";

        public static string SystemName => "Dejavoo Card Pay";

        public string PaymentSystemKey => SystemKey;

        public string PaymentSystemName => SystemName;

        public DejavooCardPaymentProcessor(ILogger logger, ICredentials credentials,
            IDejavooTerminalService terminalService,
            IDejavooPrintService printService)
        {
            _logger = logger;
            _credentials = credentials;
            _terminalService = terminalService;
            _printService = printService;
        }

        #region public members

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem,
            Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                _logger.Information("Call {MethodName}", nameof(Pay));
                // Only the order, payment item, data context and operation service reach the
                // terminal service; the sum, transaction id, cashier and printer are not
                // forwarded.
                _terminalService.Pay(order,paymentItem, context, operationService);
            }
            catch (PaymentActionFailedException)
            {
                // Rethrown unchanged so a failure already expressed as
                // PaymentActionFailedException is not logged, printed and wrapped a second time.
                throw;
            }
            catch (Exception e)
            {
                _logger?.Error(e, e.Message);
                // Null response data makes the print service emit only the host header and this
                // message, since there is no terminal response to show.
                _printService.ErrorPrint(null, e.Message);

                // Callers therefore see only PaymentActionFailedException from this method,
                // whatever failed underneath, with the original message text.
                throw new PaymentActionFailedException(e.Message);
            }
        }

        /// <summary>
        /// Returns false for every input, so this processor never reports that it can pay without
        /// the cashier.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(CanPaySilently));

            return false;
        }

        /// <summary>
        /// Unlike the fee and tip processors, this does not check the context's custom data and
        /// never throws.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(CollectData));

        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
                    IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPayment));
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
                    IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPaymentSilently));

        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations,
                    IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPaymentAdded));
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
                    IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPreliminaryPaymentEditing));

            // Returns false whatever the order or item.
            return false;
        }

        /// <summary>
        /// Only logs; no terminal call is made on this path, and CanPaySilently above returns
        /// false.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
                    IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(PaySilently));

        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
                    IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                _logger.Information("Call {MethodName}", nameof(ReturnPayment));
                // Only the nullable order id and the context are passed, so what gets cancelled is
                // determined from those two values alone.
                _terminalService.Cancel(orderId, context);
            }
            catch (PaymentActionFailedException)
            {
                // Same pass-through as in Pay, so the failure is not logged and wrapped again.
                throw;
            }
            catch (Exception e)
            {
                _logger?.Error(e, e.Message);
                // As in Pay, the slip carries only the host header and the exception message.
                _printService.ErrorPrint(null, e.Message);

                throw new PaymentActionFailedException(e.Message);
            }
        }

        /// <summary>
        /// Only logs; a return without an order is not sent to the terminal service.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
                    IReceiptPrinter printer, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(ReturnPaymentWithoutOrder));
        }

        #endregion
    }
}
