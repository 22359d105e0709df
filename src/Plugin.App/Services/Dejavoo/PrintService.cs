/*
 * Builds receipt markup as XElement trees and sends each finished document to a printer picked by
 * a fallback chain. Dejavoo card payment slips are printed as a customer copy followed by a
 * merchant copy. PrintPaymentReceipt assembles each copy from a shared payment body plus a header
 * callback and a tip-area callback. Copy-of-order receipts are composed from the cheque task,
 * device, till session and order, with extension documents placed before and after the body. The
 * footer storage service supplies both the payment count that decides whether slips are printed
 * and the footer appended to order receipts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using LazyCache;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Serilog;

namespace Plugin.App.Services.Dejavoo {

    public class PrintService : IPrintService {
        private readonly ILogger _logger;
        private readonly IAppCache _cache;
        private readonly IOperationService _operationService;
        /// <summary>
        /// Supplies the stored payment count for an order and appends the saved receipt footer for
        /// an order id.
        /// </summary>
        private readonly IReceiptFooterStorageService _footerStorageService;

        public PrintService(ILogger logger, IAppCache cache, IOperationService operationService,
            IReceiptFooterStorageService footerStorageService) {

            _logger = logger;
            _cache = cache;
            _operationService = operationService;
            _footerStorageService = footerStorageService;
        }

        /// <summary>
        /// Prints both slip copies only when at least two payments are counted. A stored count
        /// other than 1 is used as is. For a stored count of exactly 1, the order is reloaded and
        /// its payments of this payment's type are counted instead. For example, three same-type
        /// payments give 3 and print, while one matching payment leaves 1 and returns. Any
        /// exception is logged and not rethrown.
        /// </summary>
        public void TryPrintPaymentReceipt(IOrder order, IPaymentItem payment, DejavooPayData payData) {
            try {
                var payCount = _footerStorageService.CountPayments(order.Id);
                if (payCount == 1) {
                    // The reloaded order replaces the argument and is what gets printed later. If
                    // the lookup returns null, the count stays 1 and the method returns before any
                    // printing.
                    order = _operationService.TryGetOrderById(order.Id);
                    var countInOperation = order?.Payments.Count(item => item.Type.Id == payment.Type.Id) ?? 0;
                    if (countInOperation != 0) {
                        payCount = countInOperation;
                    }
                }

                if (payCount == 0) {
                    return;
                }
                
                if (payCount == 1) {
                    return;
                }

                // The customer copy is always sent before the merchant copy.
                PrintPaymentReceiptForCustomer(order, payment, payData);
                PrintPaymentReceiptForMerchant(order, payment, payData);
            }
            catch (Exception ex) {
                _logger.Error(ex, "[{ModuleName}][{MethodName}]: {ErrorMessage}", nameof(PrintService), nameof(TryPrintPaymentReceipt), ex.Message);
            }
        }

        /// <summary>
        /// Same layout as the customer copy except for the header text. The tip area comes after
        /// the payment data, so it ends up at the bottom of the slip.
        /// </summary>
        public void PrintPaymentReceiptForMerchant(IOrder order, IPaymentItem payment, DejavooPayData payData) {
            PrintPaymentReceipt(order, payment, payData,
                (data, element) => {
                    ReceiptHelpers.AddRestaurantData(element, _operationService);
                    element.Add(new XElement("center",
                        new XElement("f2", "Merchant Copy".ToUpper())));
                 },
                (data, element) => {
                    ReceiptHelpers.AddTipAreaForManuallySpecifying(element, data);
                });
        }

        public void PrintPaymentReceiptForCustomer(IOrder order, IPaymentItem payment, DejavooPayData payData) {
            PrintPaymentReceipt(order, payment, payData,
                (data, element) => {
                    ReceiptHelpers.AddRestaurantData(element, _operationService);
                    element.Add(new XElement("center",
                        new XElement("f2", "Customer Copy".ToUpper())));
                },
                (data, element) => {
                    ReceiptHelpers.AddTipAreaForManuallySpecifying(element, data);
                });
        }

        /// <summary>
        /// Builds and prints a merchant copy of an order receipt. The argument checks throw inside
        /// the try block, so a null argument is logged by the catch rather than reaching the
        /// caller.
        /// </summary>
        public void TryPrintCopyOrderReceipt(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions) {
            try {

                if (chequeTask == null) throw new ArgumentNullException(nameof(chequeTask));
                if (device == null) throw new ArgumentNullException(nameof(device));
                if (chequeExtensions == null) throw new ArgumentNullException(nameof(chequeExtensions));

                // Timing covers both building and printing, and it is logged only when no
                // exception occurs.
                var sw = Stopwatch.StartNew();

                // Root element; every section below is appended in print order.
                var receiptElement = new XElement("left");
                var session = _operationService.TryGetCafeSessionByCashRegister(device);
                var order = _operationService.TryGetOrderById(chequeTask.OrderId);
                ReceiptHelpers.AddRestaurantData(receiptElement, _operationService);

                // Each extension document's markup follows its own np element, in the order
                // BeforeCheque lists them.
                foreach (var document in chequeExtensions.BeforeCheque) {
                    receiptElement.Add(new XElement("np"));
                    receiptElement.Add(document.Markup);
                }

                receiptElement.Add(new XElement("left", $"Current terminal: {device.FriendlyName}"));
                // When no session is found, the till shift number prints as empty.
                receiptElement.Add(new XElement("pair",
                    new XAttribute("left", $"Cash register: {device.SerialNumber}"),
                    new XAttribute("right", $"Till shift:{session?.Number}")));
                // Short date plus 12-hour time with an AM/PM marker, so 3:05 PM shows as 03:05 PM;
                // both parts follow the current culture.
                receiptElement.Add(new XElement("pair",
                    new XAttribute("left", "Date:"),
                    new XAttribute("right", $"{chequeTask.OperationTime:d} {chequeTask.OperationTime:hh:mm tt}")));
                receiptElement.Add(new XElement("pair",
                    new XAttribute("left", $"Cashier: {chequeTask.CashierName}"),
                    new XAttribute("right", $"Waiter: {order?.Waiter?.Name}")));
                receiptElement.Add(new XElement("center",
                    new XElement("f2", "Merchant Copy".ToUpper())));
                receiptElement.Add(new XElement("center",
                    new XElement("f2", $"Check #{chequeTask.OrderNumber}".ToUpper())));
                receiptElement.Add(new XElement("line"));

                order = _operationService.TryGetOrderById(chequeTask.OrderId);
                // GroupBy is deferred, so the grouping runs again each time donationsGroups is
                // enumerated below. A missing order or donation list yields an empty sequence, not
                // null.
                var donationsGroups = order?.Donations
                        ?.GroupBy(item => item.Type.Name) ?? Enumerable.Empty<IGrouping<string, IPaymentItem>>();

                // Cash lines come first, then card lines, then donation lines. A null payment name
                // prints as an empty label.
                foreach (var payment in chequeTask.CashPayments) {
                    receiptElement.Add(new XElement("pair",
                        new XAttribute("left", payment.Name ?? ""),
                        new XAttribute("right", $"${payment.Sum:F2}")));
                }

                foreach (var payment in chequeTask.CardPayments) {
                    receiptElement.Add(new XElement("pair",
                        new XAttribute("left", payment.Name ?? ""),
                        new XAttribute("right", $"${payment.Sum:F2}")));
                }

                // One line per donation type name, with the amounts of all donations of that type
                // summed.
                foreach (var donationsGroup in donationsGroups) {
                    receiptElement.Add(new XElement("pair",
                        new XAttribute("left", donationsGroup.Key ?? ""),
                        new XAttribute("right", $"${donationsGroup.Sum(donation => donation.Sum):F2}")));
                }

                receiptElement.Add(new XElement("line"));

                order = _operationService.TryGetOrderById(chequeTask.OrderId);
                // The total adds donations to the cheque result sum. For example, ResultSum 50.00
                // with donations of 2.50 and 1.00 prints $53.50.
                var donationsSum = donationsGroups.Sum(donation => donation.Sum(item => item.Sum));
                receiptElement.Add(new XElement("pair",
                    new XAttribute("left", "TOTAL AMT"),
                    new XAttribute("right", $"${chequeTask.ResultSum + donationsSum:F2}")));

                // The stored footer goes after the total and before the AfterCheque documents.
                _footerStorageService.TryAddReceiptFooterToElement(order.Id, receiptElement);

                foreach (var document in chequeExtensions.AfterCheque) {
                    receiptElement.Add(new XElement("np"));
                    receiptElement.Add(document.Markup);
                }

                var doc = new Document{
                    Markup = receiptElement
                };

                TryPrint(doc);

                sw.Stop();
                _logger.Information("[{ModuleName}][{MethodName}] stopwatch:{Stopwatch}", nameof(PrintService), nameof(TryPrintCopyOrderReceipt), sw.Elapsed);
            }
            catch (Exception ex) {
                _logger.Error(ex, "[{ModuleName}][{MethodName}]: {ErrorMessage}", nameof(PrintService), nameof(TryPrintCopyOrderReceipt), ex.Message);
            }
        }
        
        /// <summary>
        /// Returns a footer-only document for the caller to place after the cheque; nothing is
        /// printed here. The logged elapsed time covers only the footer lookup.
        /// </summary>
        public BeforeDoCheckActionResult GetOrderReceipt(IOrder order) {
            var sw = Stopwatch.StartNew();
            var receiptElement = new XElement("left");
            _footerStorageService.TryAddReceiptFooterToElement(order.Id, receiptElement);
            sw.Stop();
            
            _logger.Information("[{ModuleName}][{MethodName}] stopwatch:{Stopwatch}", nameof(PrintService), nameof(GetOrderReceipt), sw.Elapsed);
            
            return new BeforeDoCheckActionResult {
                AfterCheque = new List<Document> {
                    new Document {
                        Markup = receiptElement
                    }
                }
            };
        }
        
        /// <summary>
        /// There is no try/catch here, so an exception thrown while building the markup reaches the
        /// caller. Only errors during printing are absorbed by TryPrint.
        /// </summary>
        public void PrintResponseData(Clients.Dejavoo.Models.ResponseData responseData, string description) {
            var element = new XElement("left");
            ReceiptHelpers.AddResponseData(element, responseData, description, _operationService);

            var doc = new Document{
                Markup = element
            };

            TryPrint(doc);
        }

        public void PrintInfo(string description) {
            var element = new XElement("left");
            // Reuses the response-data helper, passing null data and only the description.
            ReceiptHelpers.AddResponseData(element, null, description, _operationService);

            var doc = new Document{
                Markup = element
            };

            TryPrint(doc);
        }

        /// <summary>
        /// Shared layout for payment slips: the optional before callback, the payment data, then
        /// the optional after callback, all appended to one root element. A null callback is
        /// skipped, so passing neither prints the payment body alone.
        /// </summary>
        private void PrintPaymentReceipt(IOrder order, IPaymentItem payment, DejavooPayData payData,
            Action<DejavooPayData, XElement> beforeGenerator = null, Action<DejavooPayData, XElement> afterGenerator = null) {
            var receiptElement = new XElement("left");
            beforeGenerator?.Invoke(payData, receiptElement);
            ReceiptHelpers.AddPaymentData(receiptElement, order, payData);
            afterGenerator?.Invoke(payData, receiptElement);

            var doc = new Document{
                Markup = receiptElement
            };

            TryPrint(doc);
        }
        
        /// <summary>
        /// The first printer returned by the lookup chain is used, with the report printer as the
        /// last resort. Any exception, including one from Print itself, is logged and swallowed, so
        /// callers of the print methods never see printing errors.
        /// </summary>
        private void TryPrint(Document document) {
            try {
                //сначала пробуем напечатать на чековом принтере
                var printerRef = _operationService.TryGetReceiptChequePrinter(raiseEventOnFailure: false);
                //иначе на бухгалтерском
                if (printerRef == null)
                    printerRef = _operationService.TryGetBillPrinter(raiseEventOnFailure: false);

                //иначе на документном
                if (printerRef == null)
                    printerRef = _operationService.TryGetDocumentPrinter(raiseEventOnFailure: false);

                //иначе на принтере отчётов
                if (printerRef == null)
                    printerRef = _operationService.GetReportPrinter();

                _operationService.Print(printerRef, document);
            }
            catch (Exception ex) {
                _logger.Error(ex, ex.Message);
            }
        }

    }
}
