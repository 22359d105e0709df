/*
 * Declares storage of Dejavoo payments per order id, each a payment item paired with its pay data,
 * which can be read back or written as footer markup into a receipt element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Plugin.App.Models;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Storage of the Dejavoo payments shown in the bill footer.
    /// </summary>
    public interface IReceiptFooterStorageService
    {
        void AddPaymentInfo(Guid orderId, IPaymentItem paymentItem, DejavooPayData payData);

        /// <summary>
        /// Removal is keyed by payment item id, not order id.
        /// </summary>
        void RemovePaymentInfo(Guid paymentItemId);

        int CountPayments(Guid orderId);

        IEnumerable<(IPaymentItem, DejavooPayData)> GetPayments(Guid orderId);

        void TryAddReceiptFooterToElement(Guid orderId, XElement element);
    }
}
