// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Data.Device
{
    using System.Collections.Generic;
    using Resto.Front.Api.Data.Print;

    /// <summary>A cash register.</summary>
    public interface ICashRegisterInfo
    {
        /// <summary>The register's display name.</summary>
        string FriendlyName { get; }

        /// <summary>The register's serial number.</summary>
        string SerialNumber { get; }
    }

    /// <summary>A till shift.</summary>
    public interface ICafeSession
    {
        /// <summary>The shift's number.</summary>
        int Number { get; }
    }

    /// <summary>Documents iikoFront adds before and after a cheque.</summary>
    public class CashRegisterChequeExtensions
    {
        /// <summary>Documents printed before the cheque.</summary>
        public List<Document> BeforeCheque { get; set; }

        /// <summary>Documents printed after the cheque.</summary>
        public List<Document> AfterCheque { get; set; }
    }

    /// <summary>What a cheque task processor adds to the cheque.</summary>
    public class BeforeDoCheckActionResult
    {
        /// <summary>Documents printed after the cheque.</summary>
        public List<Document> AfterCheque { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Results
{
    /// <summary>The result of a cash register command.</summary>
    public class PostResult
    {
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    using System;
    using System.Collections.Generic;

    /// <summary>A cash register command.</summary>
    public class CashRegisterTask
    {
        /// <summary>The cashier's name.</summary>
        public string CashierName { get; set; }
    }

    /// <summary>A bill of an order.</summary>
    public class BillTask : CashRegisterTask
    {
        /// <summary>The order's id.</summary>
        public Guid OrderId { get; set; }

        /// <summary>The order's number.</summary>
        public int OrderNumber { get; set; }

        /// <summary>The sum of the order.</summary>
        public decimal ResultSum { get; set; }

        /// <summary>True for a refund.</summary>
        public bool IsRefund { get; set; }
    }

    /// <summary>A cheque of an order.</summary>
    public class ChequeTask : BillTask
    {
        /// <summary>When the cheque is printed.</summary>
        public DateTime OperationTime { get; set; }

        /// <summary>The cash payments.</summary>
        public List<ChequePayment> CashPayments { get; set; }

        /// <summary>The other (non-cash) payments.</summary>
        public List<ChequePayment> CardPayments { get; set; }
    }

    /// <summary>A payment on a cheque.</summary>
    public class ChequePayment
    {
        /// <summary>The payment type's name.</summary>
        public string Name { get; set; }

        /// <summary>The sum.</summary>
        public decimal Sum { get; set; }
    }
}
