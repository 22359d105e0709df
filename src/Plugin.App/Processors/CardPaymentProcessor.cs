/*
 * Routes card payments to the terminal service: Pay passes the order, payment item, context and
 * operation service to ITerminalService.Pay, and ReturnPayment passes the order id, transaction id
 * and context to ITerminalService.Cancel. In both methods, a failure that is not already a
 * PaymentActionFailedException is logged, its message is printed through IPrintService, and it is
 * then raised again as a PaymentActionFailedException. Every other callback only logs its name,
 * and CanPaySilently and OnPreliminaryPaymentEditing return false. The processor holds no state
 * beyond the four services given to its constructor.
 */
namespace Plugin.App.Processors
{
    using Plugin.App.Interfaces;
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
    public sealed class CardPaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Writes the Call entry at the start of each callback, and the error with its stack trace
        /// when a terminal call fails.
        /// </summary>
        private readonly ILogger _logger;
        private readonly ICredentials _credentials;
        /// <summary>
        /// Does the actual work of Pay and ReturnPayment; this class adds only logging and error
        /// translation around its calls.
        /// </summary>
        private readonly ITerminalService _terminalService;
        /// <summary>
        /// Receives, via PrintInfo, the message of each failure that is not already a
        /// PaymentActionFailedException.
        /// </summary>
        private readonly IPrintService _printService;

        /// <summary>Состоит только из строчных латинских символов и знака подчеркивания. Используется для нахождения обработчика платежа по ключу.</summary>
        /// <value>Системный ключ.</value>
        public static string SystemKey => "dejavoo_card_payment";

        /// <summary>Название типа оплаты в кассовой системе.</summary>
        /// <value>Системное название.</value>
        public static string SystemName => "Dejavoo Card Pay";

        /// <inheritdoc/>
        public string PaymentSystemKey => SystemKey;

        /// <inheritdoc/>
        public string PaymentSystemName => SystemName;

        /// <summary>Конструктор.</summary>
        /// <param name="logger">Объект логгера.</param>
        /// <param name="credentials">Данные пользователя.</param>
        /// <param name="terminalService">Сервис терминала.</param>
        /// <param name="printService">Сервис печати.</param>
        public CardPaymentProcessor(ILogger logger,
                                    ICredentials credentials,
                                    ITerminalService terminalService,
                                    IPrintService printService)
        {
            // No argument is checked here; with a null logger, Pay and ReturnPayment fail inside
            // their try blocks and surface a PaymentActionFailedException, while the other
            // callbacks throw a NullReferenceException.
            _logger = logger;
            _credentials = credentials;
            _terminalService = terminalService;
            _printService = printService;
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
            try
            {
                _logger.Information("Call {MethodName}", nameof(Pay));

                // The sum, transaction id, point of sale, cashier, printer and view manager are
                // not forwarded to the terminal service; the sum appears only in failure messages.
                _terminalService.Pay(order, paymentItem, context, operationService);
            }
            catch (PaymentActionFailedException ex)
            {
                // A failure already reported as PaymentActionFailedException is not logged or
                // printed again; it is raised anew with the sum prefixed, so for a sum of 10 and
                // the message Declined the new message is [SUM:10] Payment: Declined.
                throw new PaymentActionFailedException($"[SUM:{sum}] Payment: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Any other exception is logged, its message is printed, and it is then turned
                // into the same prefixed PaymentActionFailedException as above; if PrintInfo
                // itself throws, that exception leaves Pay instead.
                _logger?.Error(ex, ex.Message);
                _printService.PrintInfo(ex.Message);
                throw new PaymentActionFailedException($"[SUM:{sum}] Payment: {ex.Message}");
            }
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
            try
            {
                _logger.Information("Call {MethodName}", nameof(ReturnPayment));
                // orderId may be null and is forwarded as is; the sum is not passed to Cancel.
                _terminalService.Cancel(orderId, transactionId, context);
            }
            catch (PaymentActionFailedException)
            {
                // Unlike Pay, a terminal-reported failure is rethrown unchanged with throw;, which
                // keeps its original message and stack trace and adds no sum prefix.
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and printed as in Pay, but the resulting
                // PaymentActionFailedException carries the bare message, for example Timeout
                // rather than [SUM:10] Payment: Timeout.
                _logger?.Error(ex, ex.Message);
                _printService.PrintInfo(ex.Message);
                throw new PaymentActionFailedException(ex.Message);
            }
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
            // Only logs; no terminal call is made for a return without an order.
            _logger.Information("Call {MethodName}", nameof(ReturnPaymentWithoutOrder));
        }

        /// <inheritdoc/>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(CanPaySilently));
            // Answers false for every sum, order and context, without consulting the terminal.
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
            // Collects no data; unlike TipPaymentProcessor.CollectData, it does not inspect the
            // context's custom data.
            _logger.Information("Call {MethodName}", nameof(CollectData));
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
            // Emergency cancellation only logs here; unlike ReturnPayment, it does not call
            // ITerminalService.Cancel.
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
            // Always returns false, whatever order or payment item is given.
            return false;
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
            // Silent payment only logs and, unlike Pay, does not call the terminal service.
            _logger.Information("Call {MethodName}", nameof(PaySilently));
        }
    }
}
