// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api
{
    using System;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.UI;

    /// <summary>An external payment system that iikoFront calls for the payment types bound to its key.</summary>
    public interface IPaymentProcessor
    {
        /// <summary>The payment system's key (lower-case latin letters and '_').</summary>
        string PaymentSystemKey { get; }

        /// <summary>The payment system's name.</summary>
        string PaymentSystemName { get; }

        /// <summary>Pays the payment item of the order.</summary>
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
                 IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        /// <summary>Pays without user interaction.</summary>
        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
                         IReceiptPrinter printer, IPaymentDataContext context);

        /// <summary>Returns whether the payment can be made without user interaction.</summary>
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);

        /// <summary>Returns a payment.</summary>
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
                           IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        /// <summary>Returns a payment that has no order.</summary>
        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
                                       IReceiptPrinter printer, IViewManager viewManager);

        /// <summary>Collects the data of a payment added manually, before it is added.</summary>
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        /// <summary>Cancels a payment after a failure.</summary>
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
                                    IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        /// <summary>Cancels a payment after a failure, without user interaction.</summary>
        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
                                            IReceiptPrinter printer, IPaymentDataContext context);

        /// <summary>Called after a payment item was added to an order.</summary>
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations,
                            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        /// <summary>Called when a preliminary payment is edited; returns whether the processor handled it.</summary>
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
                                         IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }
}
