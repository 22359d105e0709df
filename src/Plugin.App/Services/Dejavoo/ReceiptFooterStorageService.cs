/*
 * Keeps an in-memory list of card payments, each stored as its order id, payment item and pay
 * data, and uses it to add payment details to receipt XML. The constructor fills the list from
 * orders that are not yet closed. AddPaymentInfo and RemovePaymentInfo keep the list current.
 * TryAddReceiptFooterToElement reads the payments for one order and appends their lines to a
 * receipt element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Services.Dejavoo
{
	public class ReceiptFooterStorageService : IReceiptFooterStorageService {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        
        /// <summary>
        /// Tuple fields are Item1 order id, Item2 payment item and Item3 pay data. Adding does not
        /// check for duplicates, so the same payment can appear twice.
        /// </summary>
        private readonly List<(Guid, IPaymentItem, DejavooPayData)> _values;
        
        public ReceiptFooterStorageService(ILogger logger, IPaymentsService paymentsService, IOperationService operationService) {
            _logger = logger;
            _operationService = operationService;
            _values = new List<(Guid, IPaymentItem, DejavooPayData)>();
            
            // This call must come after _values and _logger are set, because LoadInfo adds entries
            // through AddPaymentInfo.
            LoadInfo(logger, paymentsService, operationService);
        }
        
        public void AddPaymentInfo(Guid orderId, IPaymentItem paymentItem, DejavooPayData payData) {
            _logger.Information("Added payment:{PaymentId} to order:{OrderId} info:{@Data}", paymentItem.Id, orderId, payData);
            _values.Add((orderId, paymentItem, payData));
        }

        public void RemovePaymentInfo(Guid paymentItemId) {
            _logger.Information("Removed payment:{PaymentId}", paymentItemId);
            // ToList copies the matches before removing them, because removing from _values while
            // Where is still enumerating it would throw. Every entry with this payment id is
            // removed, whatever its order.
            _values.Where(item => item.Item2.Id == paymentItemId).ToList().ForEach(item => _values.Remove(item));
        }

        public int CountPayments(Guid orderId) {
            return GetPayments(orderId).Count();
        }

        public IEnumerable<(IPaymentItem, DejavooPayData)> GetPayments(Guid orderId) {
            // Returns a lazy query, so each Any, Count or foreach scans _values again and sees its
            // current contents.
            return _values.Where(item => item.Item1 == orderId).Select(item => (item.Item2, item.Item3));
        }

        public void TryAddReceiptFooterToElement(Guid orderId, XElement element) {
            try {
                var order = _operationService.TryGetOrderById(orderId);
                if (order == null) {
                    return;
                }

                var payments = GetPayments(orderId);
                if (!payments.Any()) {
                    _logger.Information("[{ModuleName}][{MethodName}] There are no payments processed by the plugin.", nameof(ReceiptFooterStorageService), nameof(TryAddReceiptFooterToElement));
                    return;
                }

                // Only a lone payment gets the tip area, and only when its pay data is not null.
                // With several payments, each gets a separator line and its data without that
                // check.
                if (payments.Count() == 1) {
                    var payment = payments.First();
                    var payData = payment.Item2;
                    if (payData != null) {
                        element.Add(new XElement("line"));
                        ReceiptHelpers.AddPaymentData(element, order, payData);
                        ReceiptHelpers.AddTipAreaForManuallySpecifying(element, payData);
                    }
                }
                else {
                    foreach (var pay in payments) {
                        var payData = pay.Item2;
                        element.Add(new XElement("line"));
                        ReceiptHelpers.AddPaymentData(element, order, payData);
                    }
                }
            }
            catch (Exception ex) {
                // Any exception is logged and swallowed, so the element may keep lines already
                // added.
                _logger.Error(ex, ex.Message);
            }
        }
        private void LoadInfo(ILogger logger, IPaymentsService paymentsService, IOperationService operationService) {
            // Relies on the OrderStatus order, treating every status below Closed as open.
            var openedOrders = operationService.GetOrders(false).Where(item => item.Status < OrderStatus.Closed);
            foreach (var openedOrder in openedOrders) {
                foreach (var cardPayment in paymentsService.GetCardPayments(openedOrder)) {
                    var orderId = openedOrder.Id;
                    var payData = paymentsService.GetPayData(cardPayment);
                    if (payData != null) {
                        AddPaymentInfo(openedOrder.Id, cardPayment, payData);
                    }
                    else{
                        logger.Information("Payment:{PaymentId} not added to order:{OrderId} because payData is null", cardPayment.Id, orderId);
                    }
                }
            }
        }
    }
}
