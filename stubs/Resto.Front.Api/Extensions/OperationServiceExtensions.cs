// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Extensions
{
    using System;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.InMemory;

    /// <summary>Extensions of <see cref="IOperationService"/>.</summary>
    public static class OperationServiceExtensions
    {
        /// <summary>Adds a preliminary payment to the delivery order and returns it.</summary>
        public static IPaymentItem AddPreliminaryPaymentItem(this IOperationService operationService, decimal paymentSum,
            IPaymentItemAdditionalData additionalData, IPaymentType paymentType, IDeliveryOrder order, ICredentials credentials)
        {
            if (operationService is InMemoryOperationService host)
            {
                return host.AddPreliminaryPaymentItem(paymentSum, additionalData, paymentType, order, credentials);
            }

            throw new NotSupportedException("This stand-in works with its in-memory host only.");
        }
    }
}
