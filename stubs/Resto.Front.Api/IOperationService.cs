// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api
{
    using System;
    using System.Collections.Generic;
    using Resto.Front.Api.Data.Device;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Print;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Devices;
    using Resto.Front.Api.UI;

    /// <summary>iikoFront's operations: registrations, orders, payment types, printers.</summary>
    public interface IOperationService
    {
        /// <summary>Registers a payment system; dispose the result to unregister.</summary>
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder = false);

        /// <summary>Registers a cheque task processor; dispose the result to unregister.</summary>
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);

        /// <summary>Adds a button to the plug-ins menu; dispose the result to remove it.</summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);

        /// <summary>Returns the credentials of the user with the PIN; throws AuthenticationException otherwise.</summary>
        ICredentials AuthenticateByPin(string pin);

        /// <summary>Returns the restaurant.</summary>
        IRestaurant GetHostRestaurant();

        /// <summary>Returns the order, or null when absent.</summary>
        IOrder TryGetOrderById(Guid orderId);

        /// <summary>Returns the order; throws EntityNotFoundException when absent.</summary>
        IOrder GetOrderById(Guid orderId);

        /// <summary>Returns the orders.</summary>
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool excludeDeliveryOrders = false);

        /// <summary>Returns the delivery orders.</summary>
        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted = false);

        /// <summary>Returns the delivery order, or null when absent.</summary>
        IDeliveryOrder TryGetDeliveryOrderById(Guid orderId);

        /// <summary>Returns the payment types.</summary>
        IReadOnlyList<IPaymentType> GetPaymentTypes();

        /// <summary>Returns the payment type; throws EntityNotFoundException when absent.</summary>
        IPaymentType GetPaymentTypeById(Guid paymentTypeId);

        /// <summary>Returns the key of the payment system bound to the payment type, empty when none.</summary>
        string GetPaymentSystemKey(IPaymentType paymentType);

        /// <summary>Returns the donation types that can be added to the order.</summary>
        IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order);

        /// <summary>Adds a donation to the order and returns it.</summary>
        IPaymentItem AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType,
                                 IPaymentItemAdditionalData additionalData, bool isProcessed, decimal donationSum);

        /// <summary>Deletes a donation of the order.</summary>
        void DeleteDonation(ICredentials credentials, IOrder order, IPaymentItem donationItem);

        /// <summary>Returns the open till shift of the cash register, or null.</summary>
        ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister);

        /// <summary>Returns the receipt cheque printer, or null.</summary>
        IPrinterRef TryGetReceiptChequePrinter(bool raiseEventOnFailure);

        /// <summary>Returns the bill printer, or null.</summary>
        IPrinterRef TryGetBillPrinter(bool raiseEventOnFailure);

        /// <summary>Returns the document printer, or null.</summary>
        IPrinterRef TryGetDocumentPrinter(bool raiseEventOnFailure);

        /// <summary>Returns the report printer.</summary>
        IPrinterRef GetReportPrinter();

        /// <summary>Prints the document; returns whether it was printed.</summary>
        bool Print(IPrinterRef printer, Document document);
    }
}
