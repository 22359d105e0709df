/*
 * Defines a tip payment type that refuses manual entry: CollectData rejects the payment with a
 * PaymentActionFailedException when the payment data context carries no custom data. It is the
 * only callback here that can refuse anything. Every other callback only logs its name, so paying,
 * returning or cancelling a tip makes no terminal call and changes no order, and CanPaySilently
 * and OnPreliminaryPaymentEditing return false. Its only dependency is the logger, and it keeps no
 * other state.
 */
namespace Plugin.App.Processors
{
    using Plugin.Sdk.Attributes;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.UI;
    using Serilog;
    using System;

    /// <summary>Класс обработчика платежа.</summary>
    [Precreation]
    public sealed class TipPaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Injected logger for the Call entries; the error path in CollectData writes to the static
        /// Serilog Log instead.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>Состоит только из строчных латинских символов и знака подчеркивания. Используется для нахождения обработчика платежа по ключу.</summary>
        /// <value>Системный ключ.</value>
        public static string SystemKey => "dejavoo_tip_payment";

        /// <summary>Название типа оплаты в кассовой системе.</summary>
        /// <value>Системное название.</value>
        public static string SystemName => "Dejavoo Tip Pay";

        /// <inheritdoc/>
        public string PaymentSystemKey => SystemKey;

        /// <inheritdoc/>
        public string PaymentSystemName => SystemName;

        /// <summary>Конструктор.</summary>
        /// <param name="logger">Объект логгера.</param>
        public TipPaymentProcessor(ILogger logger) => _logger = logger;

        /// <inheritdoc/>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(CanPaySilently));
            // Answers false for every sum, order and context.
            return false;
        }

        /// <inheritdoc/>
        public void CollectData(Guid orderId,
                                Guid paymentTypeId,
                                IUser cashier,
                                IReceiptPrinter printer,
                                IViewManager viewManager,
                                IPaymentDataContext context)
        {
            try
            {
                // If the custom data is null, empty or only spaces, the payment is refused; any
                // other text lets CollectData return normally without reading it further.
                if (string.IsNullOrWhiteSpace(context.GetCustomData()))
                {
                    throw new PaymentActionFailedException("This payment type cannot be added manually.");
                }
            }
            catch (PaymentActionFailedException)
            {
                // The refusal is rethrown unchanged, so it reaches the caller as a
                // PaymentActionFailedException with its message intact.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a NullReferenceException from a null context, is
                // logged through the static Serilog Log rather than _logger and then swallowed, so
                // CollectData returns normally.
                Log.Error(ex, ex.Message);
            }
        }

        /// <inheritdoc/>
        public void EmergencyCancelPayment(decimal sum,
                                           Guid? orderId,
                                           Guid paymentTypeId,
                                           Guid transactionId,
                                           IPointOfSale pointOfSale,
                                           IUser cashier,
                                           IReceiptPrinter printer,
                                           IViewManager viewManager,
                                           IPaymentDataContext context)
        {
            // Emergency cancellation only logs; no other action is taken for the tip.
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPayment));
        }

        /// <inheritdoc/>
        public void EmergencyCancelPaymentSilently(decimal sum,
                                                   Guid? orderId,
                                                   Guid paymentTypeId,
                                                   Guid transactionId,
                                                   IPointOfSale pointOfSale,
                                                   IUser cashier,
                                                   IReceiptPrinter printer,
                                                   IPaymentDataContext context)
        {
            // The silent emergency cancel likewise only logs.
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPaymentSilently));
        }

        /// <inheritdoc/>
        public void OnPaymentAdded(IOrder order,
                                   IPaymentItem paymentItem,
                                   IUser cashier,
                                   IOperationService operations,
                                   IReceiptPrinter printer,
                                   IViewManager viewManager,
                                   IPaymentDataContext context)
        {
            // Only logs; the added payment item and the context are not inspected.
            _logger.Information("Call {MethodName}", nameof(OnPaymentAdded));
        }

        /// <inheritdoc/>
        public bool OnPreliminaryPaymentEditing(IOrder order,
                                                IPaymentItem paymentItem,
                                                IUser cashier,
                                                IOperationService operationService,
                                                IReceiptPrinter printer,
                                                IViewManager viewManager,
                                                IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPreliminaryPaymentEditing));
            // Always returns false for the order and payment item given.
            return false;
        }

        /// <inheritdoc/>
        public void Pay(decimal sum,
                        IOrder order,
                        IPaymentItem paymentItem,
                        Guid transactionId,
                        IPointOfSale pointOfSale,
                        IUser cashier,
                        IOperationService operationService,
                        IReceiptPrinter printer,
                        IViewManager viewManager,
                        IPaymentDataContext context)
        {
            // Paying the tip only logs; nothing is charged here, and neither the sum nor the
            // custom data is read.
            _logger.Information("Call {MethodName}", nameof(Pay));
        }

        /// <inheritdoc/>
        public void PaySilently(decimal sum,
                                IOrder order,
                                IPaymentItem paymentItem,
                                Guid transactionId,
                                IPointOfSale pointOfSale,
                                IUser cashier,
                                IReceiptPrinter printer,
                                IPaymentDataContext context)
        {
            // Silent payment likewise only logs.
            _logger.Information("Call {MethodName}", nameof(PaySilently));
        }

        /// <inheritdoc/>
        public void ReturnPayment(decimal sum,
                                  Guid? orderId,
                                  Guid paymentTypeId,
                                  Guid transactionId,
                                  IPointOfSale pointOfSale,
                                  IUser cashier,
                                  IReceiptPrinter printer,
                                  IViewManager viewManager,
                                  IPaymentDataContext context)
        {
            // Returning a tip only logs; unlike CardPaymentProcessor.ReturnPayment, there is no
            // terminal cancel call and no error translation.
            _logger.Information("Call {MethodName}", nameof(ReturnPayment));
        }

        /// <inheritdoc/>
        public void ReturnPaymentWithoutOrder(decimal sum,
                                              Guid? orderId,
                                              Guid paymentTypeId,
                                              IPointOfSale pointOfSale,
                                              IUser cashier,
                                              IReceiptPrinter printer,
                                              IViewManager viewManager)
        {
            // A return without an order only logs as well.
            _logger.Information("Call {MethodName}", nameof(ReturnPaymentWithoutOrder));
        }
    }
}
