/*
 * Supplies the receipt result for each bill cheque. BeforeDoCheckAction treats the task as a
 * BillTask and looks up its order through IOperationService. For a sale, it asks IPrintService
 * first to try printing a copy and then to build the result it returns. A missing order, a refund
 * or a caught exception each yield a freshly constructed BeforeDoCheckActionResult instead of an
 * error. The pay-in, pay-out, X and Z report and after-cheque callbacks only log their names.
 */
namespace Plugin.App.Processors
{
    using Plugin.App.Interfaces;
    using Plugin.Sdk.Attributes;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Device;
    using Resto.Front.Api.Data.Device.Results;
    using Resto.Front.Api.Data.Device.Tasks;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Devices;
    using Resto.Front.Api.UI;
    using Serilog;
    using System;

    /// <summary>Обработчик задач с чеками.</summary>
    [Precreation]
    public sealed class ChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor
    {
        /// <summary>
        /// Records the Call entry and each path that returns an empty result.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Resolves the cheque's OrderId to the order whose receipt is built.
        /// </summary>
        private readonly IOperationService _operationService;
        /// <summary>
        /// Prints the order copy, builds the receipt result and prints exception messages.
        /// </summary>
        private readonly IPrintService _printService;

        /// <summary>Возвращает значение true, если данный обработчик является основным на данной кассе, иначе — false.</summary>
        /// <value>Первичный.</value>
        public bool IsPrimary => true;

        /// <summary>Конструктор.</summary>
        /// <param name="logger">Объект логгера.</param>
        /// <param name="operationService">Механизм взаимодействия с заказами.</param>
        /// <param name="printService">Сервис печати.</param>
        public ChequeTaskProcessor(ILogger logger, IOperationService operationService, IPrintService printService)
        {
            // No argument is checked; a null operation service leads to an empty result through
            // the catch block, but a null print service can also throw from inside that catch
            // block and escape.
            _logger = logger;
            _operationService = operationService;
            _printService = printService;
        }

        /// <summary>Метод вызывается непосредственно перед срабатыванием команды кассы, на вход он получает список задач, описывающих параметры чеков, которые будут добавлены в пробиваемый чек.</summary>
        /// <param name="chequeTask">Данные чека.</param>
        /// <param name="device">Информация о кассе.</param>
        /// <param name="chequeExtensions">Расширение чека.</param>
        /// <param name="viewManager">Механизм взаимодействия с окнами.</param>
        /// <returns>Результат перед выполнением операции проверки.</returns>
        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask,
                                                             ICashRegisterInfo device,
                                                             CashRegisterChequeExtensions chequeExtensions,
                                                             IViewManager viewManager)
        {
            try
            {
                _logger.Information("Call {MethodName}", nameof(BeforeDoCheckAction));

                // The task is assumed to be a BillTask; any other ChequeTask type throws
                // InvalidCastException here, and the catch below turns that into a logged, printed
                // error and an empty result.
                var order = _operationService.GetOrderById(((BillTask)chequeTask).OrderId);
                // If the lookup returns null, the step ends with an empty result and no copy
                // printed.
                if (order == null)
                {
                    _logger?.Error("[" + nameof(BeforeDoCheckAction) + "] Order is null");
                    return new BeforeDoCheckActionResult();
                }

                // Refund cheques are left as they are: no copy is printed and no receipt result is
                // built, though the skip is logged at Error level.
                if (((BillTask)chequeTask).IsRefund)
                {
                    _logger?.Error("[" + nameof(BeforeDoCheckAction) + "] Forming the footer and printing a copy are skipped since this is a Refund.");
                    return new BeforeDoCheckActionResult();
                }

                // The copy attempt comes first and gets the raw task, device and cheque
                // extensions; if it throws, GetOrderReceipt is never reached and the catch returns
                // an empty result.
                _printService.TryPrintCopyOrderReceipt(chequeTask, device, chequeExtensions);
                return _printService.GetOrderReceipt(order);
            }
            catch (Exception ex)
            {
                // Any exception in the steps above is logged, its message is printed via
                // PrintInfo, and it is replaced by an empty result instead of propagating; an
                // exception thrown by PrintInfo itself still escapes.
                _logger?.Error(ex, ex.Message);
                _printService.PrintInfo(ex.Message);
                return new BeforeDoCheckActionResult();
            }
        }

        /// <inheritdoc/>
        public void BeforePayIn(ICashRegisterInfo device,
                                decimal sumToPayIn,
                                bool isCloseSession,
                                IUser cashier,
                                IViewManager viewManager)
        {
            // Only logs; the pay-in sum and the session flag are not examined.
            _logger.Information("Call {MethodName}", nameof(BeforePayIn));
        }

        /// <inheritdoc/>
        public void BeforePayOut(ICashRegisterInfo device,
                                 decimal availableSum,
                                 ref decimal sumToPayOut,
                                 bool isCloseSession,
                                 IUser cashier,
                                 IViewManager viewManager)
        {
            // sumToPayOut is passed by ref but left unchanged, so the requested pay-out amount
            // stays as given.
            _logger.Information("Call {MethodName}", nameof(BeforePayOut));
        }

        /// <inheritdoc/>
        public void AfterDoCheckAction(ChequeTask chequeTask,
                                       PostResult result,
                                       ICashRegisterInfo device,
                                       IViewManager viewManager)
        {
            // The post result of the cheque is not examined; only the call is logged.
            _logger.Information("Call {MethodName}", nameof(AfterDoCheckAction));
        }

        /// <inheritdoc/>
        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterPayIn));
        }

        /// <inheritdoc/>
        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterPayOut));
        }

        /// <inheritdoc/>
        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterXReport));
        }

        /// <inheritdoc/>
        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterZReport));
        }

        /// <inheritdoc/>
        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(BeforeXReport));
        }

        /// <inheritdoc/>
        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(BeforeZReport));
        }
    }
}
