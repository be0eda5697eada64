using System;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Card operations through the payment terminal server: sales, returns, tip adjustments, batch
    /// settlement and the import of payments taken remotely on the terminals.
    /// </summary>
    public interface IDejavooTerminalService
    {
        void RemotePay(IOperationService operationService);

        void Settle();

        DejavooPayData Pay(IOrder order, IPaymentItem payment, IPaymentDataContext context, IOperationService operationService);

        void Cancel(Guid? orderId, IPaymentDataContext context);

        void AdjustTipToPayment(IOrder order, IPaymentItem payment, decimal tip, IOperationService operationService);
    }
}
