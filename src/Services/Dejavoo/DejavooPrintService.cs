/*
 * Builds and prints cheque markup for card payments. The data comes either from the payment-type
 * service (which card type to match, and each item's stored pay data) or from a terminal response
 * with an optional message. The result is XML, which is either returned as a document to add after
 * a cheque or sent straight to a printer. Immediate printing goes through one helper that picks a
 * printer from the operation service in a fixed fallback order. The two markup builders differ in
 * input: one reads stored pay data per payment item, the other a response object that may be null.
 */
using Clients.Dejavoo.Models;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Device;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Plugin.App.Services.Dejavoo
{
    public class DejavooPrintService : IDejavooPrintService
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IDejavooPaymentsTypeService _paymentsTypeService;

        public DejavooPrintService(ILogger logger, IOperationService operationService,
            IDejavooPaymentsTypeService paymentsTypeService)
        {
            _logger = logger;
            _operationService = operationService;
            _paymentsTypeService = paymentsTypeService;
        }

        /// <summary>
        /// Returns an empty result when no payment has the card type, so nothing extra is added.
        /// Otherwise it returns one document whose blocks are each followed by a line element, e.g.
        /// two card payments give block, line, block, line.
        /// </summary>
        public BeforeDoCheckActionResult GetOfflinePayment(IEnumerable<IPaymentItem> payments)
        {
            var paymentType = _paymentsTypeService.GetCardType();
            // The filter is deferred, so Any and the foreach below each run it over payments.
            var paymentItems = payments.Where(item => item.Type.Id == paymentType.Id);

            if (!paymentItems.Any())
            {
                return new BeforeDoCheckActionResult();
            }

            var chequeMarkup = new XElement("left");

            foreach (var item in paymentItems)
            {
                chequeMarkup.Add(GetChequePaymentData(item));
                chequeMarkup.Add(new XElement("line"));
            }

            var result = new BeforeDoCheckActionResult
            {
                AfterCheque = new List<Document>(new[]
                {
                    new Document {Markup = chequeMarkup}
                })
            };

            return result;
        }

        /// <summary>
        /// Prints at once rather than returning markup; if the item has no pay data, the document
        /// holds only an empty left element.
        /// </summary>
        public void PrintAdjustTipCheque(IPaymentItem paymentItem)
        {
            var document = new Document() { Markup = GetChequePaymentData(paymentItem) };

            Print(document);
        }

        /// <summary>
        /// responseData may be null; the processors pass null together with an exception message.
        /// </summary>
        public void ErrorPrint(ResponseData responseData, string description)
        {
            var document = new Document() { Markup = GetChequePaymentData(responseData, description) };

            Print(document);
        }

        #region private members

        private void Print(Document document)
        {
            // Printers are tried in the order receipt cheque, bill, document, and only the first
            // non-null one is used; the report printer is the last resort.
            var printer = _operationService.TryGetReceiptChequePrinter(false);

            if (printer == null)
            {
                printer = _operationService.TryGetBillPrinter(null, false);
            }

            if (printer == null)
            {
                printer = _operationService.TryGetDocumentPrinter(null, false);
            }

            if (printer == null)
            {
                printer = _operationService.GetReportPrinter();
            }

            _operationService.Print(printer, document, false);
        }

        private XElement GetChequePaymentData(ResponseData responseData, string description)
        {
            // The header (host name and address between two line elements) appears only when a
            // host restaurant is returned; a null name or address prints as empty text.
            var host = _operationService.GetHostRestaurant();
            var markup = new XElement("left");

            if (host != null)
            {
                markup.Add(new XElement("line"));
                markup.Add(new XElement("left", new XElement("f2", host.Name ?? string.Empty)));
                markup.Add(new XElement("left", new XElement("f2", host.Address ?? string.Empty)));
                markup.Add(new XElement("line"));
            }

            // Without response data only the header and a non-blank description are printed; with
            // no host and a blank description the element stays empty.
            if (responseData == null)
            {
                if (!string.IsNullOrWhiteSpace(description))
                {
                    markup.Add(new XElement("left", description));
                }

                return markup;
            }

            if (responseData.GeneralResponse != null)
            {
                // The detailed message comes first, uppercased, ahead of the caller's description.
                markup.Add(new XElement("left",
                    new XElement("f2", responseData.GeneralResponse.DetailedMessage?.ToUpper() ?? string.Empty)));
            }

            if (!string.IsNullOrWhiteSpace(description))
            {
                markup.Add(new XElement("left", description));
            }

            if (responseData.GeneralResponse != null)
            {
                markup.Add(new XElement("np"));
                markup.Add(new XElement("pair", new XAttribute("left", $"Resp: {responseData.GeneralResponse.Message ?? string.Empty}"),
                new XAttribute("right", $"Code: {responseData.GeneralResponse.StatusCode ?? string.Empty}")));
            }

            markup.Add(new XElement("np"));
            // The date uses the current culture's short pattern and the time a 12-hour clock with
            // a designator, e.g. 15:05 prints as 03:05 PM; each value comes from its own
            // DateTime.Now read.
            markup.Add(new XElement("pair", new XAttribute("left", DateTime.Now.ToString("d")),
                new XAttribute("right", DateTime.Now.ToString("hh:mm tt"))));

            markup.Add(new XElement("np"));

            if (responseData.CardData != null)
            {
                markup.Add(new XElement("pair", new XAttribute("left",
                    responseData.CardData.CardType?.ToUpper() ?? string.Empty), new XAttribute("right", string.Empty)));
                // Only the last four digits follow an asterisk, e.g. Last4 "1234" prints "*1234"
                // and a null value prints "*".
                markup.Add(new XElement("pair", new XAttribute("left", "Card number:"),
                    new XAttribute("right", $"*{responseData.CardData.Last4 ?? string.Empty}")));
            }

            // RefID is printed even when ReferenceId is null, with an empty value.
            markup.Add(new XElement("left", $"RefID:{responseData.ReferenceId ?? string.Empty}"));

            if (responseData.Amounts != null)
            {
                // The amount follows "USD $" with no format string, so its text is the value's
                // default string form.
                markup.Add(new XElement("pair",
                    new XAttribute("left", "AMOUNT"),
                    new XAttribute("right", $"USD ${responseData.Amounts.Amount}")));
            }

            markup.Add(new XElement("pair",
                new XAttribute("left", $"Trans #{responseData.TransactionNumber ?? string.Empty}"),
                new XAttribute("right", $"Batch #{responseData.BatchNumber ?? string.Empty}")));

            if (responseData.GeneralResponse != null)
            {
                // The status message is repeated at the bottom in uppercase, after the Resp pair
                // above.
                markup.Add(new XElement("left",
                    new XElement("f2", responseData.GeneralResponse.Message?.ToUpper() ?? string.Empty)));
            }

            return markup;
        }

        /// <summary>
        /// Returns an empty left element when the item has no pay data, so callers never receive
        /// null.
        /// </summary>
        private XElement GetChequePaymentData(IPaymentItem payment)
        {
            var markup = new XElement("left");
            var payData = _paymentsTypeService.GetPayData(payment);

            if (payData != null)
            {
                markup.Add(new XElement("pair", new XAttribute("left",
                    payData.CardType?.ToUpper() ?? string.Empty), new XAttribute("right", string.Empty)));
                markup.Add(new XElement("pair", new XAttribute("left", "Card number:"),
                    new XAttribute("right", "*" + (payData.Last4 ?? string.Empty))));
                markup.Add(new XElement("pair", new XAttribute("left", "Payment type:"),
                    new XAttribute("right", payData.PaymentType ?? string.Empty)));
                markup.Add(new XElement("left", "RefID:" + (payData.ReferenceId ?? string.Empty)));
                // The response line is built from the stored auth code, e.g. AuthCode "123456"
                // gives "APPROVAL $123456".
                markup.Add(new XElement("pair", new XAttribute("left", "Resp:"), new XAttribute("right", "APPROVAL $" + (payData.AuthCode ?? string.Empty))));
                // The amount is the payment item's own Sum, not a value taken from the stored pay
                // data.
                markup.Add(new XElement("pair",
                    new XAttribute("left", "AMOUNT"),
                    new XAttribute("right", "USD $" + payment.Sum)));
                markup.Add(new XElement("pair",
                    new XAttribute("left", "Trans #" + (payData.TransactionNumber ?? string.Empty)),
                    new XAttribute("right", "Batch #" + (payData.BatchNumber ?? string.Empty))));
            }

            return markup;
        }

        #endregion
    }
}
