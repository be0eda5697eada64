/*
 * Declares lookups of the card, tip and fee payment types, reading a payment item's sale data, and
 * listing card payments.
 */
using System.Collections.Generic;
using Plugin.App.Models;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    public interface IDejavooPaymentsTypeService
    {
        IPaymentType GetCardType();

        IPaymentType GetTipsType();

        IPaymentType GetFeeType();

        DejavooPayData GetPayData(IPaymentItem paymentItem);

        IEnumerable<DejavooPayment> GetDejavooPayments();
    }
}
