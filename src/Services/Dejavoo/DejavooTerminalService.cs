/*
 * Connects the restaurant front to Dejavoo card terminals listed in DejavooConfig: card sales,
 * returns, tip adjustment, batch settlement, and importing approved terminal transactions into new
 * delivery orders as preliminary payments. Pay, Cancel and AdjustTipToPayment send a request
 * through IPaymentClient and check the reply in the same order: StatusCode 0, then IsSuccessful, a
 * null Data, a null GeneralResponse, "1000" as busy, and any status other than "0000" or null as a
 * failure, each printed and thrown as PaymentActionFailedException. A successful sale is stored as
 * DejavooPayData JSON, and its CreateBody is replayed later by Cancel and AdjustTipToPayment. Tip
 * and fee amounts are kept as donations on the order, which are found again by matching
 * ReferenceId.
 */
using System;
using System.Linq;
using Clients.Dejavoo.Interfaces;
using Clients.Dejavoo.Models;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Serilog;

namespace Plugin.App.Services.Dejavoo
{
    /// <summary>
    /// Card-terminal operations for orders, built on the services passed to the constructor.
    /// </summary>
    public class DejavooTerminalService : IDejavooTerminalService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Injected operation service; RemotePay reads delivery orders through it but edits them
        /// through its operationService parameter, and Cancel both reads and edits through it.
        /// </summary>
        private readonly IOperationService _operationService;
        private readonly IPaymentClient _paymentClient;
        private readonly ICredentials _credentials;
        private readonly IDejavooPaymentsTypeService _paymentsTypeService;
        private readonly IDejavooPrintService _printService;
        /// <summary>
        /// Supplies the Terminals list; each entry gives Tpn, AuthKey, MerchantNumber and the
        /// IsMain flag used by Pay.
        /// </summary>
        private readonly BaseConfigurationService<DejavooConfig> _configurationService;

        public DejavooTerminalService(ILogger logger,
            ICredentials credentials,
            IOperationService operationService,
            IPaymentClient paymentClient,
            IDejavooPaymentsTypeService paymentsTypeService,
            IDejavooPrintService printService,
            BaseConfigurationService<DejavooConfig> configurationService)
        {
            _logger = logger;
            _operationService = operationService;
            _paymentClient = paymentClient;
            _credentials = credentials;
            _paymentsTypeService = paymentsTypeService;
            _printService = printService;
            _configurationService = configurationService;
        }

        /// <summary>
        /// Matches approved transactions from every configured terminal against new delivery orders
        /// with a positive ResultSum, pairing a transaction with an order when its InvoiceNumber
        /// equals the order Number as text. Each match becomes a preliminary card payment plus tip
        /// and fee donations, written through the operationService argument.
        /// </summary>
        public void RemotePay(IOperationService operationService)
        {
            // Fetched once for every page and terminal; a null tips or fee type makes
            // UpdateDonation throw for each transaction, and the catch below logs that as an Error
            // after the preliminary payment has already been added.
            var cardType = _paymentsTypeService.GetCardType();
            var tipsType = _paymentsTypeService.GetTipsType();
            var feeType = _paymentsTypeService.GetFeeType();

            var configData = _configurationService.Get();

            // Where is deferred, so this filter runs again each time deliveryOrders is enumerated
            // in the loops below.
            var deliveryOrders = _operationService.GetDeliveryOrders()
                    .Where(item => item.ResultSum > 0 && item.Status == OrderStatus.New);

            // Reference IDs of pay data already stored on these orders' payments; payments with no
            // pay data give null and are dropped. Transactions carrying one of these IDs are
            // treated as already imported.
            var referenceIds = deliveryOrders.SelectMany(order =>
                    order.Payments.Select(payment => _paymentsTypeService.GetPayData(payment)?.ReferenceId))
                .Where(item => item != null);

            foreach (var terminal in configData.Terminals)
            {
                // Pages through the terminal's transaction list in windows of 500: 1-500,
                // 501-1000, and so on up to 4001-4500. Any failure, empty page or non-approved
                // general status stops paging for this terminal only; the next terminal is still
                // queried.
                for (var i = 1; i < 4500; i += 500)
                {
                    var body = new StatusListBody
                    {
                        Authkey = terminal.AuthKey,
                        Tpn = terminal.Tpn,
                        TransactionFromIndex = i,
                        TransactionToIndex = i + 499,
                    };

                    var result = _paymentClient.StatusList(body);
                    // StatusCode 0 is the case Pay reports as no response from the terminal.
                    if (result.StatusCode == 0 || !result.IsSuccessful)
                    {
                        break;
                    }

                    var data = result.Data;
                    if (data == null)
                    {
                        break;
                    }

                    var generalResponse = data.GeneralResponse;
                    // && binds tighter than ||, so paging stops when the general response is
                    // missing, when its code is set and is not "0000", or when the page holds no
                    // transactions; a null code counts as approved.
                    if (generalResponse == null || generalResponse.StatusCode != "0000" && generalResponse.StatusCode != null || !data.Transactions.Any())
                    {
                        break;
                    }


                    // Keeps transactions that are approved under the same rule as the page check
                    // and whose ReferenceId is not yet on any order payment. The query is deferred
                    // and is evaluated again for every Contains and inner loop below.
                    var successTransactions = data.Transactions.Where(item => item.GeneralResponse != null)
                        .Where(item => item.GeneralResponse.StatusCode == "0000" || item.GeneralResponse.StatusCode == null)
                        .Where(item => !referenceIds.Contains(item.ReferenceId));

                    // Invoice numbers are text; order number 1234 matches only InvoiceNumber
                    // "1234".
                    var invoices = successTransactions.Select(item => item.InvoiceNumber);

                    // ToList fixes the matching orders before ForEach; an order matched by two
                    // transactions receives two preliminary payments, one per transaction.
                    deliveryOrders.Where(item => invoices.Contains(item.Number.ToString()))
                        .ToList()
                        .ForEach(order =>
                        {
                            foreach (var transaction in successTransactions.Where(item => item.InvoiceNumber == order.Number.ToString()))
                            {
                                 var amountsData = transaction.Amounts;
                                 var amount = amountsData.Amount;
                                 // CreateBody is rebuilt from this terminal and transaction in the
                                 // same shape Pay sends, so a later Cancel or tip adjustment goes
                                 // to the terminal that took the payment.
                                 var dejavooPayData = new DejavooPayData
                                 {
                                     Amount = amount,
                                     Tip = amountsData.TipAmount,
                                     Fee = amountsData.FeeAmount,
                                     Last4 = transaction.CardData.Last4,
                                     CardType = transaction.CardData.CardType,
                                     AuthCode = transaction.AuthCode,
                                     BatchNumber = transaction.BatchNumber,
                                     PaymentType = transaction.PaymentType,
                                     ReferenceId = transaction.ReferenceId,
                                     TransactionNumber = transaction.TransactionNumber,
                                     CreateBody = new DejavooBody(
                                         terminal.Tpn,
                                         terminal.AuthKey,
                                         amount,
                                         transaction.ReferenceId,
                                         order.Number.ToString())
                                     {
                                         MerchantNumber = terminal.MerchantNumber,
                                     },
                                 };

                                 // The pay data is serialized onto the payment item so the
                                 // transaction details, including ReferenceId, travel with the
                                 // payment.
                                 var paymentItemAdditionalData = new ExternalPaymentItemAdditionalData
                                 {
                                     CustomData = dejavooPayData.ToJson(),
                                 };

                                 try
                                 {
                                     // Orders that are not IDeliveryOrder are passed over without
                                     // a log entry.
                                     if (order is IDeliveryOrder deliveryOrder)
                                     {
                                          _logger.Information("[DejavooTerminal][{Method}] Number:{Number}", nameof(RemotePay), order.Number);
                                          _logger.Information("[DejavooTerminal][{Method}] ResultSum:{ResultSum}", nameof(RemotePay), order.ResultSum);
                                          _logger.Information("[DejavooTerminal][{Method}] Amount:{Amount}", nameof(RemotePay), dejavooPayData.Amount);
                                          _logger.Information("[DejavooTerminal][{Method}] Tip:{Tip}", nameof(RemotePay), dejavooPayData.Tip);
                                          _logger.Information("[DejavooTerminal][{Method}] Fee:{Fee}", nameof(RemotePay), dejavooPayData.Fee);
                                          // Reloads the order through the service that makes the
                                          // edits, so the payment is added to the current version
                                          // rather than to the one from the earlier query.
                                          var updateOrder = operationService.TryGetDeliveryOrderById(deliveryOrder.Id);
                                         operationService.AddPreliminaryPaymentItem(amount,
                                             paymentItemAdditionalData,
                                             cardType,
                                             updateOrder,
                                             _credentials);

                                         // Tip first, then fee; a zero value removes any donation
                                         // of that type carrying this ReferenceId instead of
                                         // adding one.
                                         UpdateDonation(operationService, updateOrder, tipsType, dejavooPayData, dejavooPayData.Tip);
                                         UpdateDonation(operationService, updateOrder, feeType, dejavooPayData, dejavooPayData.Fee);

                                         _logger.Information("[DejavooTerminal][{Method}] {@Data}", nameof(RemotePay), dejavooPayData);
                                     }
                                 }
                                 catch (Exception e)
                                 {
                                     // The three entity exceptions are logged at Information level
                                     // and every other exception at Error level; in both cases the
                                     // loop goes on with the next transaction and the remaining
                                     // pages.
                                     switch (e)
                                     {
                                         case EntityAlreadyInUseException _:
                                         case EntityModifiedException _:
                                         case EntityNotFoundException _:
                                             _logger.Information("[DejavooTerminal][{Method}] Delivery order {Number}:{Id} was not processed due to error: {Error}",
                                                     nameof(RemotePay),
                                                     order.Number,
                                                     order.Id,
                                                     e.Message);
                                             break;

                                         default:
                                             _logger.Error(e, e.Message);
                                             break;
                                     }
                                 }
                             }
                        });
                }
            }
        }

        /// <summary>
        /// Sends a "Close" settlement to every configured terminal, each with a new GUID as
        /// ReferenceId so no two requests share a reference.
        /// </summary>
        public void Settle()
        {
            var configData = _configurationService.Get();

            foreach (var terminal in configData.Terminals)
            {
                var body = new SettleBody
                {
                    Authkey = terminal.AuthKey,
                    Tpn = terminal.Tpn,
                    ReferenceId = Guid.NewGuid().ToString(),
                    SettlementType = "Close",
                };

                _paymentClient.Settle(body);
            }
        }

        /// <summary>
        /// Charges one payment item on the main terminal. If the payment already carries pay data,
        /// that data is returned and no Sale is sent, so a repeated call does not charge the card
        /// twice. The payment Id becomes the terminal ReferenceId and the order number the invoice
        /// number, which is the key RemotePay matches on.
        /// </summary>
        public DejavooPayData Pay(IOrder order, IPaymentItem payment, IPaymentDataContext context, IOperationService operationService)
        {
            var customData = _paymentsTypeService.GetPayData(payment);

            if (customData != null)
            {
                return customData;
            }

            // Only the first terminal marked IsMain takes sales; other terminals are reached only
            // by RemotePay and Settle.
            var terminal = _configurationService.Get().Terminals.FirstOrDefault(item => item.IsMain);
            if (terminal == null)
            {
                var error = "The payment terminal is not configured.";
                _printService.ErrorPrint(null, error);
                throw new PaymentActionFailedException(error);
            }

            var tpn = terminal.Tpn;
            var authKey = terminal.AuthKey;
            var merchantNumber = terminal.MerchantNumber;

            var invoiceNumber = order.Number.ToString();
            var referenceId = payment.Id.ToString();
            var amount = payment.Sum;

            var body = new DejavooBody(
                tpn,
                authKey,
                amount,
                referenceId,
                invoiceNumber)
            {
                MerchantNumber = merchantNumber,
            };

            var result = _paymentClient.Sale(body);
            // StatusCode 0 is read as no response at all, ahead of the IsSuccessful check.
            if (result.StatusCode == 0)
            {
                var error = "Failed to receive a response from the payment terminal.";
                _printService.ErrorPrint(null, error);
                throw new PaymentActionFailedException(error);
            }

            if (!result.IsSuccessful)
            {
                var error = "Failed to make a payment through the payment terminal.";
                _printService.ErrorPrint(null, error);
                throw new PaymentActionFailedException(error);
            }

            var data = result.Data;
            if (data == null)
            {
                var error = "Failed to make a payment through the payment terminal. (Empty Response).";
                _printService.ErrorPrint(data, error);
                throw new PaymentActionFailedException(error);
            }

            var generalResponse = data.GeneralResponse;
            if (generalResponse == null)
            {
                var error = "Failed to make a payment through the payment terminal. (Empty GeneralResponse).";
                _printService.ErrorPrint(data, error);
                throw new PaymentActionFailedException(error);
            }

            // Status "0001" means the card covered only part of the amount. The partially approved
            // amount is returned at once, so the guest is not charged for a payment that is then
            // refused; a return the terminal does not approve is added to the error.
            if (generalResponse.StatusCode == "0001")
            {
                var error = "Failed to make a payment through the payment terminal. (Only partial payment available).\nTo successfully pay using this card, you need to create a payment with the amount of the card balance.";
                // The return uses the partially approved amount when the reply has one: a sale of
                // 50.00 approved for 30.00 returns 30.00; without Amounts the full requested
                // amount is sent back.
                body.Amount = data.Amounts?.Amount ?? body.Amount;
                var returnResult = _paymentClient.Return(body);
                var returnResponse = returnResult.Data?.GeneralResponse;
                if (returnResult.StatusCode == 0 || !returnResult.IsSuccessful || returnResponse == null
                    || returnResponse.StatusCode != "0000" && returnResponse.StatusCode != null)
                {
                    error += "\nThe partially approved amount could not be returned through the payment terminal.";
                }

                _printService.ErrorPrint(data, error);

                throw new PaymentActionFailedException(error);
            }

            // Checked before the generic status test so the busy message is shown instead of the
            // terminal's DetailedMessage.
            if (generalResponse.StatusCode == "1000")
            {
                var error = "The server is busy right now. Please repeat the operation later or open the payment processing window.";
                _printService.ErrorPrint(data, error);
                throw new PaymentActionFailedException(error);
            }

            // A null status code is treated the same as "0000".
            if (generalResponse.StatusCode != "0000" && generalResponse.StatusCode != null)
            {
                var error = $"Failed to make a payment through the payment terminal.\n{generalResponse.DetailedMessage}.";
                _printService.ErrorPrint(data, error);
                throw new PaymentActionFailedException(error);
            }

            var amounts = data.Amounts;
            if (amounts == null)
            {
                var error = "Failed to make a payment through the payment terminal.(Empty AmountsData).";
                _printService.ErrorPrint(data, error);
                throw new PaymentActionFailedException(error);
            }

            // CreateBody keeps the sale request, including payment Id as ReferenceId and amount,
            // for Cancel and AdjustTipToPayment to reuse.
            var dejavooPayData = new DejavooPayData
            {
                Amount = amounts.Amount,
                Tip = amounts.TipAmount,
                Fee = amounts.FeeAmount,
                Last4 = data.CardData.Last4,
                CardType = data.CardData.CardType,
                AuthCode = data.AuthCode,
                BatchNumber = data.BatchNumber,
                PaymentType = data.PaymentType,
                ReferenceId = data.ReferenceId,
                TransactionNumber = data.TransactionNumber,
                CreateBody = body
            };

            // The pay data is stored in the context before the donation updates, so it is already
            // in place when UpdateDonation throws for an unconfigured tip or fee type.
            context.SetCustomData(dejavooPayData.ToJson());

            var tipsType = _paymentsTypeService.GetTipsType();
            UpdateDonation(operationService, order, tipsType, dejavooPayData, dejavooPayData.Tip);

            var feeType = _paymentsTypeService.GetFeeType();
            UpdateDonation(operationService, order, feeType, dejavooPayData, dejavooPayData.Fee);

            _logger.Information("[DejavooTerminal][{Method}] {@Data}", nameof(Pay), dejavooPayData);

            return dejavooPayData;
        }

        /// <summary>
        /// Reverses a stored payment by sending a Return with the original sale body, then removes
        /// the tip and fee donations tied to it. The context must hold the JSON written by Pay.
        /// </summary>
        public void Cancel(Guid? orderId, IPaymentDataContext context)
        {
            var data = context.GetCustomData().GetObjectFromJson<DejavooPayData>();

            // Only the outgoing request gets a new reference; data.ReferenceId keeps the sale
            // value, which DeleteDonation uses below to find the donations.
            data.CreateBody.ReferenceId = Guid.NewGuid().ToString();

            var result = _paymentClient.Return(data.CreateBody);
            if (result.StatusCode == 0)
            {
                var error = "Failed to receive a response from the payment terminal.";
                _printService.ErrorPrint(null, error);
                throw new PaymentActionFailedException(error);
            }

            if (!result.IsSuccessful)
            {
                var error = "Failed to cancel via payment terminal.";
                _printService.ErrorPrint(null, error);
                throw new PaymentActionFailedException(error);
            }

            var response = result.Data;
            if (response == null)
            {
                var error = "Failed to cancel via payment terminal. (Empty Response).";
                _printService.ErrorPrint(response, error);
                throw new PaymentActionFailedException(error);
            }

            var generalResponse = response.GeneralResponse;
            if (generalResponse == null)
            {
                var error = "Failed to cancel via payment terminal. (Empty GeneralResponse).";
                _printService.ErrorPrint(response, error);
                throw new PaymentActionFailedException(error);
            }

            if (generalResponse.StatusCode == "1000")
            {
                var error = "The server is busy right now. Please repeat the operation later or open the payment processing window.";
                _printService.ErrorPrint(response, error);
                throw new PaymentActionFailedException(error);
            }

            if (generalResponse.StatusCode != "0000" && generalResponse.StatusCode != null)
            {
                var error = $"Failed to cancel via payment terminal.\n{generalResponse.DetailedMessage}.";
                _printService.ErrorPrint(response, error);
                throw new PaymentActionFailedException(error);
            }

            // Donation cleanup runs only when an order Id is given and the order is found; its
            // failures are logged rather than thrown, so a completed terminal return is not
            // reported as a failed cancel.
            if (orderId.HasValue)
            {
                var order = _operationService.TryGetOrderById(orderId.Value);
                if (order != null)
                {
                    try
                    {
                        var tipsType = _paymentsTypeService.GetTipsType();
                        DeleteDonation(_operationService, order, tipsType, data);

                        var feeType = _paymentsTypeService.GetFeeType();
                        DeleteDonation(_operationService, order, feeType, data);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);
                    }
                }
            }

            _logger.Information("[DejavooTerminal][{Method}]", nameof(Cancel));
        }

        /// <summary>
        /// Sends a tip adjustment for an existing payment using its stored sale body, then replaces
        /// the tip donation with the new amount and prints a tip cheque.
        /// </summary>
        public void AdjustTipToPayment(IOrder order, IPaymentItem payment, decimal tip, IOperationService operationService)
        {
            var data = _paymentsTypeService.GetPayData(payment);
            var body = data.CreateBody;

            // The deserialized body is changed in memory; UpdateDonation then serializes data with
            // this new TipAmount, while data.Tip still holds the tip from the sale.
            body.TipAmount = tip;

            var result = _paymentClient.TipAdjust(body);
            if (result.StatusCode == 0)
            {
                var error = "Failed to receive a response from the payment terminal.";
                _printService.ErrorPrint(null, error);
                throw new PaymentActionFailedException(error);
            }

            if (!result.IsSuccessful)
            {
                var error = "Failed to add a tip through the payment terminal.";
                _printService.ErrorPrint(null, error);
                throw new PaymentActionFailedException(error);
            }

            var response = result.Data;
            if (response == null)
            {
                var error = "Failed to add a tip through the payment terminal. (Empty Response).";
                _printService.ErrorPrint(response, error);
                throw new PaymentActionFailedException(error);
            }

            var generalResponse = response.GeneralResponse;
            if (generalResponse == null)
            {
                var error = "Failed to add a tip through the payment terminal. (Empty GeneralResponse).";
                _printService.ErrorPrint(response, error);
                throw new PaymentActionFailedException(error);
            }

            if (generalResponse.StatusCode == "1000")
            {
                var error = "The server is busy right now. Please repeat the operation later or open the payment processing window.";
                _printService.ErrorPrint(response, error);
                throw new PaymentActionFailedException(error);
            }

            if (generalResponse.StatusCode != "0000" && generalResponse.StatusCode != null)
            {
                var error = $"Failed to add a tip through the payment terminal.\n{generalResponse.DetailedMessage}.";
                _printService.ErrorPrint(response, error);
                throw new PaymentActionFailedException(error);
            }

            var tipsType = _paymentsTypeService.GetTipsType();
            // A tip of 0 takes the delete path in UpdateDonation, removing the existing tip
            // donation; a tip changed from 5 to 8 replaces the 5 donation with an 8 one.
            UpdateDonation(operationService, order, tipsType, data, tip);

            _printService.PrintAdjustTipCheque(payment);

            _logger.Information("[DejavooTerminal][{Method}]", nameof(AdjustTipToPayment));
        }

        /// <summary>
        /// Removes the order's donations of the given payment type whose stored pay data has the
        /// same ReferenceId as data. Because UpdateDonation also calls this for zero values, a null
        /// type raises the error even when there is nothing to record.
        /// </summary>
        private void DeleteDonation(IOperationService operationService, IOrder order, IPaymentType type, DejavooPayData data)
        {
            if (type == null)
            {
                var error = "The payment type is not configured (for tip or fee).";
                _logger.Warning(error);
                _printService.ErrorPrint(null, error);
                throw new PaymentActionFailedException(error);
            }

            // Donations without pay data or with a blank ReferenceId are kept; ToList fixes the
            // matches before any deletion changes the order.
            order.Donations.Where(x => x.Type.Id == type.Id).Where(item =>
            {
                var customData = _paymentsTypeService.GetPayData(item);
                if (customData == null)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(customData.ReferenceId))
                {
                    return false;
                }

                return customData.ReferenceId == data.ReferenceId;
            }).ToList().ForEach(item =>
            {
                // Reloads the order before each delete so every DeleteDonation call works on the
                // order as it stands after the previous one; the reassignment does not reach the
                // caller's variable.
                order = operationService.GetOrderById(order.Id);
                operationService.DeleteDonation(_credentials, order, item);
                _logger.Information("[DeleteDonation] Id:{Id} Name:{Name} Sum:{Sum}", item.Id, item.Type.Name, item.Sum);
            });
        }

        /// <summary>
        /// Gives the order exactly one donation of this type for this transaction when value is
        /// positive, by deleting any existing match and adding a new one; zero or a negative value
        /// only deletes. Throws when the type is unconfigured or no compatible donation type
        /// accepts it.
        /// </summary>
        private void UpdateDonation(
            IOperationService operationService,
            IOrder order,
            IPaymentType type,
            DejavooPayData data,
            decimal value)
        {
            if (value > decimal.Zero)
            {
                if (type == null)
                {
                    var error = "The payment type is not configured (for tip or fee).";
                    _logger.Warning(error);
                    _printService.ErrorPrint(null, error);
                    throw new PaymentActionFailedException(error);
                }

                _logger.Information("An attempt to add donation type {DonationTypeName} to order {OrderNumber}:{OrderId} with value {Value}.", type.Name, order.Number, order.Id, value);

                // Takes the first donation type allowed for this order whose payment types include
                // the given type.
                var donationType = operationService.GetDonationTypesCompatibleWith(order)
                    .FirstOrDefault(item => item.PaymentTypes.Select(paymentType => paymentType.Id).Contains(type.Id));

                if (donationType == null)
                {
                    _logger.Warning("Donation type {DonationTypeName} was not found for order {OrderNumber}:{OrderId}.", type.Name, order.Number, order.Id);
                    var error = $"Payment type {type.Name} does not have tipping logic configured.";
                    _printService.ErrorPrint(null, error);
                    throw new PaymentActionFailedException(error);
                }

                // Deleting before adding keeps repeated calls, such as two tip adjustments, from
                // leaving two donations for one reference.
                DeleteDonation(operationService, order, type, data);

                // Reloaded because DeleteDonation may have changed the order.
                order = operationService.GetOrderById(order.Id);

                // The pay data JSON is stored in CustomData for External types and in CardNumber
                // for Card types; types of any other kind get no donation and no error.
                if (type.Kind == PaymentTypeKind.External)
                {
                    var paymentItemAdditionalData = new ExternalPaymentItemAdditionalData
                    {
                        CustomData = data.ToJson(),
                    };

                    var result = operationService.AddDonation(_credentials, order, donationType, type, paymentItemAdditionalData, true, value);

                    _logger.Information("[AddDonation] Id:{Id} Name:{Name} Sum:{Sum}", result.Id, result.Type.Name, result.Sum);
                }
                else if(type.Kind == PaymentTypeKind.Card)
                {
                    var paymentItemAdditionalData = new CardPaymentItemAdditionalData
                    {
                        CardNumber = data.ToJson(),
                    };

                    var result = operationService.AddDonation(_credentials, order, donationType, type, paymentItemAdditionalData, true, value);
                    _logger.Information("[AddDonation] Id:{Id} Name:{Name} Sum:{Sum}", result.Id, result.Type.Name, result.Sum);
                }
            }
            else
            {
                DeleteDonation(operationService, order, type, data);
            }
        }
    }
}
