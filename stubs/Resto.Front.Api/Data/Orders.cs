// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Data.Orders
{
    using System;
    using System.Collections.Generic;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Security;

    /// <summary>The state of an order.</summary>
    public enum OrderStatus
    {
        /// <summary>Open.</summary>
        New = 0,
        /// <summary>The bill was printed.</summary>
        Bill = 1,
        /// <summary>Closed.</summary>
        Closed = 2,
        /// <summary>Deleted.</summary>
        Deleted = 3,
    }

    /// <summary>An order.</summary>
    public interface IOrder
    {
        /// <summary>The order's id.</summary>
        Guid Id { get; }

        /// <summary>The order's number.</summary>
        int Number { get; }

        /// <summary>The order's state.</summary>
        OrderStatus Status { get; }

        /// <summary>The payments of the order.</summary>
        IReadOnlyList<IPaymentItem> Payments { get; }

        /// <summary>The donations (tips, fees) of the order.</summary>
        IReadOnlyList<IPaymentItem> Donations { get; }

        /// <summary>The order's waiter.</summary>
        IUser Waiter { get; }

        /// <summary>When the order was closed, if it was.</summary>
        DateTime? CloseTime { get; }

        /// <summary>The sum to pay.</summary>
        decimal ResultSum { get; }
    }

    /// <summary>A delivery order.</summary>
    public interface IDeliveryOrder : IOrder
    {
    }
}
