/*
 * Request body for the Sale, Return and TipAdjust actions. The constructor sets seven of its nine
 * properties. MerchantNumber stays 0 and SPInProxyTimeout stays null unless set later.
 * PaymentClient omits null properties, so a null TipAmount or SPInProxyTimeout is not sent, while
 * MerchantNumber 0 is.
 */
namespace Clients.Dejavoo.Models
{
    /// <summary>
    /// Body of the Sale, Return and TipAdjust requests.
    /// </summary>
    public class DejavooBody
    {
        /// <summary>Constructor.</summary>
        public DejavooBody(string tpn, string authkey, decimal amount, string referenceId, string invoiceNumber, decimal? tipAmount, string paymentType)
        {
            Tpn = tpn;
            Authkey = authkey;
            Amount = amount;
            ReferenceId = referenceId;
            InvoiceNumber = invoiceNumber;
            TipAmount = tipAmount;
            PaymentType = paymentType;
        }

        public decimal Amount { get; set; }
        public decimal? TipAmount { get; set; }
        public string PaymentType { get; set; }
        public string ReferenceId { get; set; }
        public string InvoiceNumber { get; set; }
        public int MerchantNumber { get; set; }
        public string Tpn { get; set; }
        public string Authkey { get; set; }
        public int? SPInProxyTimeout { get; set; }
    }
}
