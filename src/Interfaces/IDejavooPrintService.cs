/*
 * Declares printing for card payments: building a cheque result from an order's payments, a tip
 * adjustment cheque and a terminal error printout.
 */
using System.Collections.Generic;
using Clients.Dejavoo.Models;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;

namespace Plugin.App.Interfaces
{
    public interface IDejavooPrintService
    {
        BeforeDoCheckActionResult GetOfflinePayment(IEnumerable<IPaymentItem> payments);

        void PrintAdjustTipCheque(IPaymentItem paymentItem);

        void ErrorPrint(ResponseData responseData, string description);
    }
}
