/*
 * Shapes into which PaymentClient deserializes SPIn responses. Names are matched as declared but
 * case-insensitively, so a field the body lacks stays null, or 0 for numbers. ResponseData
 * describes one transaction. StatusListResponse wraps a list of them with its own GeneralResponse,
 * and SettleResponse carries only a GeneralResponse.
 */
using System.Collections.Generic;

namespace Clients.Dejavoo.Models
{
    /// <summary>
    /// Response of a payment request.
    /// </summary>
    public class ResponseData
    {
        /// <summary>
        /// Null when the response body has no GeneralResponse object, so reading its codes needs a
        /// null check.
        /// </summary>
        public GeneralResponse GeneralResponse { get; set; }
        public string PaymentType { get; set; }
        public string TransactionType { get; set; }
        public Amounts Amounts { get; set; }
        public string AuthCode { get; set; }
        public string ReferenceId { get; set; }
        public string InvoiceNumber { get; set; }
        public string BatchNumber { get; set; }
        public string TransactionNumber { get; set; }
        public CardData CardData { get; set; }
    }

    /// <summary>
    /// Result codes of a request.
    /// </summary>
    public class GeneralResponse
    {
        public string HostResponseCode { get; set; }
        public string HostResponseMessage { get; set; }
        public string ResultCode { get; set; }
        public string StatusCode { get; set; }
        public string Message { get; set; }
        public string DetailedMessage { get; set; }
    }

    /// <summary>
    /// Amounts of a transaction.
    /// </summary>
    public class Amounts
    {
        /// <summary>
        /// Non-nullable decimals, so a missing amount reads as 0 and cannot be told from a real
        /// zero.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public decimal Amount { get; set; }
        public decimal TipAmount { get; set; }
        public decimal FeeAmount { get; set; }
        public decimal TaxAmount { get; set; }
    }

    /// <summary>
    /// Card of a transaction.
    /// </summary>
    public class CardData
    {
        public string CardType { get; set; }
        public string EntryType { get; set; }
        public string Last4 { get; set; }
        public string First4 { get; set; }
        public string BIN { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Response of the StatusList request.
    /// </summary>
    public class StatusListResponse
    {
        /// <summary>
        /// Null, not empty, when the response has no Transactions array.
        /// </summary>
        public List<ResponseData> Transactions { get; set; }
        public GeneralResponse GeneralResponse { get; set; }
    }

    /// <summary>
    /// Response of the Settle request.
    /// </summary>
    public class SettleResponse
    {
        public GeneralResponse GeneralResponse { get; set; }
    }
}
