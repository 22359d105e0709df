/*
 * Declares printing of Dejavoo payment slips for merchant and customer, copies of order receipts,
 * and the contents of terminal responses.
 */
using Clients.Dejavoo.Models;
using Plugin.App.Models;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Service for printing slips and receipts.
    /// </summary>
    public interface IPrintService
    {
        void TryPrintPaymentReceipt(IOrder order, IPaymentItem payment, DejavooPayData payData);

        void PrintPaymentReceiptForMerchant(IOrder order, IPaymentItem payment, DejavooPayData payData);

        void PrintPaymentReceiptForCustomer(IOrder order, IPaymentItem payment, DejavooPayData payData);

        void TryPrintCopyOrderReceipt(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions);

        /// <summary>
        /// The result type is what a cheque task processor's BeforeDoCheckAction returns, and its
        /// AfterCheque documents print after the cheque.
        /// </summary>
        BeforeDoCheckActionResult GetOrderReceipt(IOrder order);

        void PrintResponseData(ResponseData responseData, string description);

        void PrintInfo(string description);
    }
}
