/*
 * Terminal operations. Pay returns the DejavooPayData for a payment item, and AdjustTipToPayment
 * is called by the tips view model. Settle is bound to a plug-ins menu button, and the plug-in's
 * timer calls RemotePay every RemotePayPeriod.
 */
using System;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Service for payments through the Dejavoo terminal.
    /// </summary>
    public interface ITerminalService
    {
        void RemotePay(IOperationService operationService);

        void Settle();

        DejavooPayData Pay(IOrder order, IPaymentItem payment, IPaymentDataContext context, IOperationService operationService);

        void Cancel(Guid? orderId, Guid paymentId, IPaymentDataContext context);

        void AdjustTipToPayment(IOrder order, IPaymentItem payment, decimal tip, IOperationService operationService);
    }
}
