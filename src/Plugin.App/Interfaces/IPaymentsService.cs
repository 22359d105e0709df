/*
 * Looks up the Dejavoo card, tips and fee payment types, and the tip and fee amounts and items
 * tied to a card payment in an order. It also reads DejavooPayData from a payment item and lists
 * the Dejavoo payments that AdjustmentTipsViewModel shows.
 */
using System.Collections.Generic;
using Plugin.App.Models;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Service for the Dejavoo payment types and payments.
    /// </summary>
    public interface IPaymentsService
    {
        IPaymentType GetCardType();

        IPaymentType GetTipsType();

        IPaymentType GetFeeType();

        decimal GetTip(IOrder order, IPaymentItem paymentItem);

        decimal GetFee(IOrder order, IPaymentItem paymentItem);

        IPaymentItem GetTipItem(IOrder order, IPaymentItem paymentItem);

        IPaymentItem GetFeeItem(IOrder order, IPaymentItem paymentItem);

        IEnumerable<IPaymentItem> GetCardPayments(IOrder order);

        DejavooPayData GetPayData(IPaymentItem paymentItem);

        IEnumerable<DejavooPayment> GetDejavooPayments();
    }
}
