/*
 * Holds the outcome of one Dejavoo card payment: amount, fee, pre-tip amount, card last four
 * digits and type, payment type, reference, authorization, batch and transaction identifiers, and
 * the request body used.
 */
namespace Plugin.App.Models
{
    using Clients.Dejavoo.Models;

    public class DejavooPayData
    {
        public decimal Amount { get; set; }
        public decimal Fee { get; set; }
        public string Last4 { get; set; }
        public string CardType { get; set; }
        public string PaymentType { get; set; }
        public string ReferenceId { get; set; }
        public string AuthCode { get; set; }
        public string BatchNumber { get; set; }
        public string TransactionNumber { get; set; }
        public DejavooBody CreateBody { get; set; }
        public decimal PreTips { get; set; }
    }
}
