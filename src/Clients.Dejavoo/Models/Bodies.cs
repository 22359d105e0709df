namespace Clients.Dejavoo.Models
{
    /// <summary>
    /// Body of the Status request.
    /// </summary>
    public class StatusBody
    {
        public string ReferenceId { get; set; }
        public string PaymentType { get; set; } = "Credit";
        public int MerchantNumber { get; set; }
        public string Tpn { get; set; }
        public string Authkey { get; set; }
        public int? SPInProxyTimeout { get; set; }
    }

    /// <summary>
    /// Body of the StatusList request.
    /// </summary>
    public class StatusListBody
    {
        public int TransactionFromIndex { get; set; }
        public int TransactionToIndex { get; set; }
        public string PaymentType { get; set; } = "Credit";
        public int? MerchantNumber { get; set; }
        public string Tpn { get; set; }
        public string Authkey { get; set; }
    }

    /// <summary>
    /// Body of the Settle request.
    /// </summary>
    public class SettleBody
    {
        public string ReferenceId { get; set; }
        public string SettlementType { get; set; }
        public string Tpn { get; set; }
        public string Authkey { get; set; }
    }
}
