/*
 * Runs card payments on configured payment terminals for front-office orders: it sends sales and
 * waits for their outcome, cancels and tip-adjusts finished payments, closes terminal batches, and
 * imports terminal transactions into new delivery orders. Responses to sale, return and tip
 * requests pass through similar ladders of checks: transport status, response body, general status
 * code, then amounts. A successful sale becomes a DejavooPayData record that is stored as JSON on
 * the payment item and read back later for cancels and tip adjustments. Tips and fees reported by
 * the terminal are mirrored as donation items on the order and linked to their payment by
 * reference id, so each update first deletes the earlier donation with that id.
 */
using RestSharp;
using Clients.Dejavoo.Interfaces;
using Clients.Dejavoo.Models;
using Polly;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Serilog;
using ILogger = Serilog.ILogger;
using Resto.Front.Api.Extensions;

namespace Plugin.App.Services.Dejavoo
{
    /// <summary>
    /// Holds no per-order state. The only mutable state is the list of sale reference ids already
    /// sent, which lasts as long as this instance.
    /// </summary>
    public class TerminalService : ITerminalService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Used to read orders in RemotePay and for all order reads and edits in Cancel. The other
        /// public methods do their edits through the operation service passed in as a parameter.
        /// </summary>
        private readonly IOperationService _operationService;

        private readonly IPaymentClient _paymentClient;
        private readonly ICredentials _credentials;

        private readonly IPaymentsService _paymentsService;
        private readonly IPrintService _printService;
        private readonly IReceiptFooterStorageService _footerStorageService;

        /// <summary>
        /// Read fresh on every public call, so changes to the terminal list apply without
        /// rebuilding the service.
        /// </summary>
        private readonly BaseConfigurationService<DejavooConfig> _configurationService;
        /// <summary>
        /// Reference ids of sales already sent by this instance. GetCreateBodyAndSale checks this
        /// list so that a repeated Pay for the same payment id asks the terminal for the status of
        /// the earlier sale instead of charging blindly again. Entries are only added, never
        /// removed, and the list is not shared between instances.
        /// </summary>
        private readonly List<string> _sentReferenceIds;

        public TerminalService(ILogger logger,
            ICredentials credentials,
            IOperationService operationService,
            IPaymentClient paymentClient,
            IPaymentsService paymentsService,
            IPrintService printService,
            IReceiptFooterStorageService footerStorageService,
            BaseConfigurationService<DejavooConfig> configurationService)
        {
            _logger = logger;
            _operationService = operationService;
            _paymentClient = paymentClient;
            _credentials = credentials;
            _paymentsService = paymentsService;
            _printService = printService;
            _footerStorageService = footerStorageService;
            _configurationService = configurationService;
            _sentReferenceIds = new List<string>();
        }
        /// <summary>
        /// Imports terminal transactions into new delivery orders that have a positive sum and no
        /// payment yet carrying that transaction's reference id. Each configured terminal is paged
        /// through its transaction list. Each approved transaction whose invoice number equals an
        /// order number becomes a preliminary card payment, plus tip and fee donations. Order-level
        /// failures are logged and skipped, so one locked order does not stop the rest of the
        /// import.
        /// </summary>
        public void RemotePay(IOperationService operationService)
        {
            // Looked up once per call. A missing tips or fee type only matters once a transaction
            // carries a non-zero tip or fee, and UpdateDonation then throws inside the
            // per-transaction try block.
            var cardType = _paymentsService.GetCardType();
            var tipsType = _paymentsService.GetTipsType();
            var feeType = _paymentsService.GetFeeType();

            var config = _configurationService.Get();
            var deliveryOrders = _operationService.GetDeliveryOrders(false)
                .Where(item => item.ResultSum > decimal.Zero)
                .Where(item => item.Status == OrderStatus.New);
            // Reference ids already stored on payments of the candidate orders. Transactions with
            // these ids are skipped, so running the import again does not add the same terminal
            // transaction twice.
            var referenceIds = deliveryOrders
                .SelectMany(order =>
                    order.Payments.Select(payment => _paymentsService.GetPayData(payment)?.ReferenceId))
                .Where(item => item != null);

            foreach (var terminal in config.Terminals)
            {
                // Pages through transaction indexes in steps of 500, with offset taking the values
                // 1, 501, …, 4001. The pages are 1–501, 501–1001, …, 4001–4501, nine requests at
                // most per terminal.
                for (int offset = 1; offset < 4500; offset = offset + 500)
                {
                    var limit = offset + 500;
                    var requestGetStatusList = new StatusListBody()
                    {
                        Authkey = terminal.AuthKey,
                        Tpn = terminal.Tpn,
                        TransactionFromIndex = offset,
                        TransactionToIndex = limit,
                    };
                    var response = _paymentClient.GetStatusList(requestGetStatusList);
                    // A StatusCode of 0 means no HTTP response was received. Any transport failure
                    // ends paging for this terminal only, and the loop moves on to the next
                    // terminal.
                    if (response.StatusCode == 0 || !response.IsSuccessful)
                        break;

                    var data = response.Data;
                    if (data == null)
                        break;

                    var generalData = data.GeneralResponse;
                    // A general status of "0000" or null counts as success, as it does elsewhere
                    // in this class. An empty transaction list is taken as the end of the
                    // available history.
                    if (generalData == null || (generalData.StatusCode != "0000" && generalData.StatusCode != null) || !data.Transactions.Any())
                        break;

                    // Keeps only transactions that are not yet recorded on an order and whose own
                    // general status is "0000" or null.
                    var successTransactions = data.Transactions
                        .Where(item => !referenceIds.Contains(item.ReferenceId))
                        .Where(item => item.GeneralResponse != null)
                        .Where(item => item.GeneralResponse.StatusCode == "0000" || item.GeneralResponse.StatusCode == null);
                    var invoices = successTransactions.Select(item => item.InvoiceNumber);
                    // Matches on the order number rendered as a string. For example, order 1234
                    // matches transactions with InvoiceNumber "1234", and every such transaction
                    // is added to that order.
                    deliveryOrders
                        .Where(item => invoices.Contains(item.Number.ToString()))
                        .ToList()
                        .ForEach(order =>
                        {
                            var transactions = successTransactions.Where(item => item.InvoiceNumber == order.Number.ToString());
                            foreach (var transaction in transactions)
                            {
                                var amountData = transaction.Amounts;
                                var amount = amountData.Amount;

                                // Builds the same record that Pay stores, including a "Credit"
                                // create body. Cancel and AdjustTipToPayment can then work with
                                // imported payments just as with payments made at the till.
                                var dejavooPayData = new DejavooPayData
                                {
                                    Amount = amount,
                                    CreateBody = new DejavooBody(terminal.Tpn, terminal.AuthKey, amount, transaction.ReferenceId, order.Number.ToString(), null, "Credit")
                                    {
                                        MerchantNumber = terminal.MerchantNumber
                                    },
                                    Fee = amountData.FeeAmount,
                                    PreTips = amountData.TipAmount,
                                    Last4 = transaction.CardData.Last4,
                                    CardType = transaction.CardData.CardType,
                                    AuthCode = transaction.AuthCode,
                                    BatchNumber = transaction.BatchNumber,
                                    PaymentType = transaction.PaymentType,
                                    ReferenceId = transaction.ReferenceId,
                                    TransactionNumber = transaction.TransactionNumber
                                };

                                var additionalData = new ExternalPaymentItemAdditionalData
                                {
                                    CustomData = dejavooPayData.ToJson()
                                };

                                try
                                {
                                    // Only delivery orders are processed. Any other order type in
                                    // the list is skipped without a log entry.
                                    if (order is IDeliveryOrder deliveryOrder)
                                    {
                                        _logger.Information("[DejavooTerminal][{Method}] Number:{Number}", nameof(RemotePay), order.Number);
                                        _logger.Information("[DejavooTerminal][{Method}] ResultSum:{ResultSum}", nameof(RemotePay), order.ResultSum);
                                        _logger.Information("[DejavooTerminal][{Method}] Amount:{Amount}", nameof(RemotePay), dejavooPayData.Amount);
                                        _logger.Information("[DejavooTerminal][{Method}] Tip:{Tip}", nameof(RemotePay), amountData.TipAmount);
                                        _logger.Information("[DejavooTerminal][{Method}] Fee:{Fee}", nameof(RemotePay), dejavooPayData.Fee);

                                        // Re-reads the order by id right before editing it, so the
                                        // edit is based on the current revision and not on the
                                        // snapshot taken at the start of the method.
                                        deliveryOrder = operationService.TryGetDeliveryOrderById(deliveryOrder.Id);
                                        operationService.AddPreliminaryPaymentItem(amount, additionalData, cardType, deliveryOrder, _credentials);

                                        // Tip and fee are mirrored as donations. A zero value only
                                        // removes any earlier donation with the same reference id.
                                        UpdateDonation(operationService, deliveryOrder, tipsType, dejavooPayData, amountData.TipAmount);
                                        UpdateDonation(operationService, deliveryOrder, feeType, dejavooPayData, dejavooPayData.Fee);

                                        _logger.Information("[DejavooTerminal][{Method}] {@Data}", nameof(RemotePay), dejavooPayData);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // These exceptions mean the order was locked, changed or
                                    // removed during the import. They are logged at information
                                    // level and the transaction is left for a later run. Any other
                                    // exception is logged as an error, and the loop continues in
                                    // both cases.
                                    if (ex is EntityAlreadyInUseException || ex is EntityModifiedException || ex is EntityNotFoundException)
                                    {
                                        _logger.Information("[DejavooTerminal][{Method}] Delivery order {Number}:{Id} was not processed due to error: {Error}", nameof(RemotePay), order.Number, order.Id, ex.Message);
                                    }
                                    else
                                    {
                                        _logger.Error(ex, ex.Message);
                                    }
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Sends a batch close request to every configured terminal, each with a fresh reference
        /// id. Responses are not inspected, so a failure on one terminal is not reported and does
        /// not stop the others.
        /// </summary>
        public void Settle()
        {
            var config = _configurationService.Get();
            foreach (var terminal in config.Terminals)
            {
                var body = new SettleBody()
                {
                    Authkey = terminal.AuthKey,
                    Tpn = terminal.Tpn,
                    ReferenceId = Guid.NewGuid().ToString(),
                    SettlementType = "Close"
                };
                _paymentClient.Settle(body);
            }
        }

        /// <summary>
        /// Charges a payment item on the terminal marked as main and returns the resulting pay
        /// data. If the item already carries pay data, that data is returned at once with no
        /// terminal call, so calling this again is harmless. On success it stores the data on the
        /// payment context, syncs tip and fee donations, records footer info and prints a receipt.
        /// Any failure surfaces as PaymentActionFailedException.
        /// </summary>
        public DejavooPayData Pay(IOrder order, IPaymentItem payment, IPaymentDataContext context, IOperationService operationService)
        {
            var payData = _paymentsService.GetPayData(payment);
            if (payData != null)
            {
                _logger.Information("[DEBUG][{ActionName}] Payment has already been made at the terminal:{@PayData}", nameof(Pay), payData);

                return payData;
            }
            var config = _configurationService.Get();
            // Only the first terminal flagged IsMain is used. Other terminals are used only for
            // import and settlement.
            var terminal = config.Terminals.FirstOrDefault(item => item.IsMain);

            if (terminal == null)
            {
                var message = "The payment terminal is not configured.";
                _printService.PrintInfo(message);
                throw new PaymentActionFailedException(message);
            }
            _logger.Information("[DEBUG][{ActionName}] Terminal selected for payment:{@Terminal}", nameof(Pay), terminal);

            string tpn = terminal.Tpn;
            string authkey = terminal.AuthKey;
            int merchantNumber = terminal.MerchantNumber;
            string orderNumber = order.Number.ToString();
            // The payment item id is the sale's reference id. The same id is used to poll status
            // later and to detect repeated attempts in _sentReferenceIds.
            string referenceId = payment.Id.ToString();
            decimal amount = payment.Sum;

            (var createBody, var response) = GetCreateBodyAndSale(tpn, authkey, merchantNumber, orderNumber, referenceId, amount);

            // A failed first check is only logged here, and the method falls back to polling. The
            // check may already have printed its message to the operator, and for status "0001" it
            // has already sent a return for the sale.
            DejavooPayData data = null;

            try
            {
                data = GetDejavooPayDataOrThrow(createBody, response);
            }
            catch (Exception ex)
            {
                _logger.Information("Payment failed as part of a Sale request: {Message}", ex.Message);
            }
            // If the sale response was not a clean approval, the method waits for the outcome
            // through status polling. A failure in this second check is not caught, so it aborts
            // the payment.
            if (data == null)
            {
                response = WaitSaleResult(tpn, authkey, merchantNumber, referenceId);
                data = GetDejavooPayDataOrThrow(createBody, response);
            }
            else
            {
                _logger.Information("The payment was successfully completed as part of a Sale request.");
            }

            // Stores the pay data as JSON on the payment. Cancel deserializes it from this custom
            // data later.
            context.SetCustomData(data.ToJson());
            var tipsType = _paymentsService.GetTipsType();
            // The tip comes from the last terminal response, and 0 is used when it has no amounts.
            // The fee comes from the parsed pay data.
            UpdateDonation(operationService, order, tipsType, data, response.Data?.Amounts?.TipAmount ?? 0m);

            var feeType = _paymentsService.GetFeeType();
            UpdateDonation(operationService, order, feeType, data, data.Fee);

            // When the order has another payment of the same type, the method waits 2 seconds
            // before recording the footer and printing, giving the surrounding operation time to
            // complete.
            if (CheckCombinedPayment(order, payment))
            {
                _logger.Information("[DejavooTerminal][{Method}] There is more than one dejavoo payment. Added a wait for the current operation to complete.", nameof(Pay));
                Thread.Sleep(TimeSpan.FromSeconds(2));
            }

            _footerStorageService.AddPaymentInfo(order.Id, payment, data);

            _printService.TryPrintPaymentReceipt(order, payment, data);
            _logger.Information("[DejavooTerminal][{Method}] {@Data}", nameof(Pay), data);

            return data;
        }

        /// <summary>
        /// Reverses a stored payment through a return request, then removes the tip and fee
        /// donations linked to it. Every error response throws before the order is touched, so the
        /// donations and footer info stay in place when the terminal refuses the return.
        /// </summary>
        public void Cancel(Guid? orderId, Guid paymentId, IPaymentDataContext context)
        {
            // The stored create body is resent as the return request. It gets a new reference id
            // first, so the return is sent as a separate request from the original sale.
            // data.ReferenceId itself is not changed, so donations are still matched by the
            // original sale's id.
            var data = context.GetCustomData().GetObjectFromJson<DejavooPayData>();
            data.CreateBody.ReferenceId = Guid.NewGuid().ToString();
            var response = _paymentClient.Return(data.CreateBody);
            // A StatusCode of 0 means no HTTP response at all, and it is reported separately from
            // an HTTP error status.
            if (response.StatusCode == 0)
            {
                var message = "Failed to receive a response from the payment terminal.";
                _printService.PrintInfo(message);
                throw new PaymentActionFailedException(message);
            }
            if (!response.IsSuccessful)
            {
                var message = $"Failed to cancel via payment terminal.";
                _printService.PrintInfo(message);
                throw new PaymentActionFailedException(message);
            }

            var responseData = response.Data;

            if (responseData == null)
            {
                var message = $"Failed to cancel via payment terminal. (Empty Response).";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            var generalData = responseData.GeneralResponse;

            if (generalData == null)
            {
                var message = $"Failed to cancel via payment terminal. (Empty GeneralResponse).";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            // "1000" or a "busy" detail gets its own retry-later message. This check has to come
            // before the generic failure check, or the operator would see only a plain failure.
            if (generalData.StatusCode == "1000" || generalData.DetailedMessage == "busy")
            {
                var message = $"The server is busy right now. Please repeat the operation later or open the payment processing window.";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            if (generalData.StatusCode != "0000" && generalData.StatusCode != null)
            {
                var message = $"Failed to cancel via payment terminal.";
                if(!string.IsNullOrWhiteSpace(generalData.DetailedMessage))
                {
                    message = message + $"\n{generalData.DetailedMessage}.";
                }
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            // Donation clean-up runs only when the order id is given and the order can still be
            // found. Errors here are logged but do not undo the return that has already succeeded.
            if (orderId.HasValue)
            {
                var order = _operationService.TryGetOrderById(orderId.Value);
                if (order != null)
                {
                    try
                    {
                        var tipsType = _paymentsService.GetTipsType();
                        DeleteDonation(_operationService, order, tipsType, data);
                        var feeType = _paymentsService.GetFeeType();
                        DeleteDonation(_operationService, order, feeType, data);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, ex.Message);
                    }
                }
            }

            // Removes the footer info even when there was no order to clean up.
            _footerStorageService.RemovePaymentInfo(paymentId);
            _logger.Information("[DejavooTerminal][{Method}]", nameof(Cancel));
        }

        /// <summary>
        /// Sends a tip adjustment for an existing payment and then replaces the order's tip
        /// donation with the new amount. The stored create body is changed in memory only: its new
        /// TipAmount is not written back to the payment's custom data. For example, adjusting to a
        /// tip of 0 sends the request and then just deletes the earlier tip donation.
        /// </summary>
        public void AdjustTipToPayment(IOrder order, IPaymentItem payment, decimal tip, IOperationService operationService)
        {
            var data = _paymentsService.GetPayData(payment);
            data.CreateBody.TipAmount = tip;
            var body = data.CreateBody;
            var response = _paymentClient.TipAdjust(body);

            // Same error ladder as Cancel. Any non-success throws before the tip donation changes,
            // so the order keeps its old tip when the terminal rejects the adjustment.
            if (response.StatusCode == 0)
            {
                var message = "Failed to receive a response from the payment terminal.";
                _printService.PrintInfo(message);
                throw new PaymentActionFailedException(message);
            }

            if (!response.IsSuccessful)
            {
                var message = "Failed to add a tip through the payment terminal.";
                _printService.PrintInfo(message);
                throw new PaymentActionFailedException(message);
            }

            var responseData = response.Data;

            if (responseData == null)
            {
                var message = "Failed to add a tip through the payment terminal. (Empty Response).";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            var generalData = responseData.GeneralResponse;

            if (generalData == null)
            {
                var message = "Failed to add a tip through the payment terminal. (Empty GeneralResponse).";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            if (generalData.StatusCode == "1000" || generalData.DetailedMessage == "busy")
            {
                var message = $"The server is busy right now. Please repeat the operation later or open the payment processing window.";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            if (generalData.StatusCode != "0000" && generalData.StatusCode != null)
            {
                var message = "Failed to add a tip through the payment terminal.";
                if (!string.IsNullOrWhiteSpace(generalData.DetailedMessage))
                {
                    message = message + $"\n{generalData.DetailedMessage}.";
                }
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            var tipsType = _paymentsService.GetTipsType();

            UpdateDonation(operationService, order, tipsType, data, tip);

            _logger.Information("[DejavooTerminal][{Method}]", nameof(AdjustTipToPayment));
        }

        /// <summary>
        /// Deletes every donation of the given payment type whose stored pay data has the same
        /// non-blank reference id as data. A null type is only logged, so callers can run clean-up
        /// even when tips or fees are not configured.
        /// </summary>
        private void DeleteDonation(IOperationService operationService, IOrder order, IPaymentType type, DejavooPayData data)
        {
            if (type is null)
            {
                var message = "The payment type is not configured (for tip or fee).";
                _logger.Warning(message);
                return;
            }

            // The matches are copied to a list first so that deleting from the order does not
            // change the sequence being enumerated.
            order.Donations
                .Where(x => x.Type.Id == type.Id)
                .Where(item =>
                {
                    var payData = _paymentsService.GetPayData(item);
                    if (payData is null) return false;
                    if (string.IsNullOrWhiteSpace(payData.ReferenceId)) return false;
                    return payData.ReferenceId == data.ReferenceId;
                })
            .ToList()
            .ForEach((item) =>
            {
                // Reloads the order before each delete, because every edit creates a new order
                // revision and the previous object would be stale.
                order = operationService.GetOrderById(order.Id);
                operationService.DeleteDonation(_credentials, order, item);
                _logger.Information("[DeleteDonation] Id:{Id} Name:{Name} Sum:{Sum}", item.Id, item.Type.Name, item.Sum);
            });
        }

        /// <summary>
        /// Keeps exactly one donation of the given type for this payment, holding value. For
        /// example, a tip of 3.50 deletes any earlier tip donation with the same reference id and
        /// adds a new 3.50 one. A value of zero or less only deletes. A positive value with no
        /// configured type, or with no compatible donation type, throws
        /// PaymentActionFailedException and prints the reason.
        /// </summary>
        private void UpdateDonation(IOperationService operationService, IOrder order, IPaymentType type, DejavooPayData data, decimal value)
        {
            if (value > decimal.Zero)
            {
                if (type is null)
                {
                    var message = "The payment type is not configured (for tip or fee).";
                    _logger.Warning(message);
                    _printService.PrintInfo(message);
                    throw new PaymentActionFailedException(message);
                }
                _logger.Information("An attempt to add donation type {DonationTypeName} to order {OrderNumber}:{OrderId} with value {Value}.", type.Name, order.Number, order.Id, value);
                // Picks the first donation type available for this order whose allowed payment
                // types include the configured tip or fee type.
                var donation = operationService.GetDonationTypesCompatibleWith(order).FirstOrDefault(item => item.PaymentTypes.Select(paymentType => paymentType.Id).Contains(type.Id));
                if (donation is null)
                {
                    _logger.Warning("Donation type {DonationTypeName} was not found for order {OrderNumber}:{OrderId}.", type.Name, order.Number, order.Id);

                    var message = $"Payment type {type.Name} does not have tipping logic configured.";
                    _printService.PrintInfo(message);
                    throw new PaymentActionFailedException(message);
                }

                // The old donation is deleted first and the order is reloaded, so the add below
                // works on the revision that no longer contains it.
                DeleteDonation(operationService, order, type, data);
                order = operationService.GetOrderById(order.Id);

                IPaymentItem item;

                // External types carry the pay data as custom data, and card types carry it in the
                // card number field. Both let DeleteDonation read the reference id back later. For
                // any other kind nothing is added, after the old donation was already deleted.
                if (type.Kind == PaymentTypeKind.External)
                {
                    var additionalData = new ExternalPaymentItemAdditionalData
                    {
                        CustomData = data.ToJson()
                    };
                    item = operationService.AddDonation(_credentials, order, donation, type, additionalData, true, value);
                    _logger.Information("[AddDonation] Id:{Id} Name:{Name} Sum:{Sum}", item.Id, item.Type.Name, item.Sum);
                }
                else if (type.Kind == PaymentTypeKind.Card)
                {
                    var additionalData = new CardPaymentItemAdditionalData
                    {
                        CardNumber = data.ToJson()
                    };
                    item = operationService.AddDonation(_credentials, order, donation, type, additionalData, true, value);
                    _logger.Information("[AddDonation] Id:{Id} Name:{Name} Sum:{Sum}", item.Id, item.Type.Name, item.Sum);
                }
            }
            else
            {
                DeleteDonation(operationService, order, type, data);
            }
        }

        /// <summary>
        /// Builds the sale request and sends it, unless an earlier sale with this reference id is
        /// already reported as approved. In that case the status response is returned in place of a
        /// new sale response. The create body is returned in both cases, so later returns and tip
        /// adjustments reuse it.
        /// </summary>
        private (DejavooBody, RestResponse<ResponseData>) GetCreateBodyAndSale(string tpn, string authkey, int merchantNumber, string orderNumber, string referenceId, decimal amount)
        {
            var createBody = new DejavooBody(tpn, authkey, amount, referenceId, orderNumber, null, "Credit")
            {
                MerchantNumber = merchantNumber,
                SPInProxyTimeout = 200
            };

            RestResponse<ResponseData> response = null;
            // Only ids sent by this instance are checked. After a restart the first sale for a
            // payment id is sent without asking for its status first.
            if (_sentReferenceIds.Contains(referenceId))
            {
                response = GetSaleResult(tpn, authkey, merchantNumber, referenceId);
            }

            var message = response?.Data?.GeneralResponse?.Message ?? string.Empty;

            // Any message other than exactly "Approved", including an empty one when no status was
            // asked for, leads to a new sale request.
            if (message != "Approved")
            {
                response = _paymentClient.Sale(createBody);
                _sentReferenceIds.Add(referenceId);
            }

            return (createBody, response);
        }

        /// <summary>
        /// Asks the terminal for the status of one transaction by reference id. It is used both
        /// before sending a repeated sale and as the body of the polling loop.
        /// </summary>
        private RestResponse<ResponseData> GetSaleResult(string tpn, string authkey, int merchantNumber, string referenceId)
        {
            var requestGetStatus = new StatusBody
            {
                Authkey = authkey,
                Tpn = tpn,
                SPInProxyTimeout = 60,
                MerchantNumber = merchantNumber,
                ReferenceId = referenceId,
            };

            return _paymentClient.GetStatus(requestGetStatus);
        }

        /// <summary>
        /// Polls for the sale outcome after a first wait of 5 seconds. If every attempt keeps
        /// hitting a retry condition, the last response is returned as it is, and the caller's
        /// check then rejects it.
        /// </summary>
        private RestResponse<ResponseData> WaitSaleResult(string tpn, string authkey, int merchantNumber, string referenceId)
        {
            Thread.Sleep(TimeSpan.FromSeconds(5));

            // Retries while there is no HTTP response, no body, a "Terminal was disconnected"
            // detail, or status "2007" or "2008". Each retry waits 4 seconds, up to 25 retries, so
            // polling takes up to about 5 + 25 × 4 = 105 seconds plus request time. Any other
            // response, success or failure, ends polling at once.
            return Policy.HandleResult<RestResponse<ResponseData>>(item =>
            {
                if (item.StatusCode == 0)
                {
                    return true;
                }

                if (item.Data == null)
                {
                    return true;
                }

                var generalData = item.Data.GeneralResponse;
                var detailedMessage = generalData?.DetailedMessage ?? string.Empty;
                var statusCode = generalData?.StatusCode ?? string.Empty;

                if (detailedMessage.Contains(@"Terminal was disconnected"))
                {
                    return true;
                }

                if (statusCode == "2007" || detailedMessage.Contains(@"Terminal was disconnected"))
                {
                    return true;
                }

                if (statusCode == "2008")
                {
                    return true;
                }

                return false;
            }).WaitAndRetry(25, _ => TimeSpan.FromSeconds(4), (restResponse, timeSpan, retryNumber) =>
            {
                _logger.Information("Sale request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; Content={Content}",
                    restResponse.Result.StatusCode, timeSpan, retryNumber, restResponse.Result.ResponseUri, restResponse.Result.Content);
            }).Execute(() => GetSaleResult(tpn, authkey, merchantNumber, referenceId));
        }

        /// <summary>
        /// True when the order has another payment item of the same payment type. For example, two
        /// card payments of the same type on one order return true for either of them.
        /// </summary>
        private bool CheckCombinedPayment(IOrder order, IPaymentItem payment)
        {
            return order.Payments
                .Where(item => item.Type.Id == payment.Type.Id)
                .Any(item => item.Id != payment.Id);
        }

        /// <summary>
        /// Turns a sale or status response into pay data, or throws PaymentActionFailedException
        /// after printing a message to the operator. Success needs a response, a body, a general
        /// response with status "0000" or null, result code "0", and amounts.
        /// </summary>
        private DejavooPayData GetDejavooPayDataOrThrow(DejavooBody createBody, RestResponse<ResponseData> response)
        {
            if (response.StatusCode == 0)
            {
                var message = "Failed to receive a response from the payment terminal.";
                _printService.PrintInfo(message);
                throw new PaymentActionFailedException(message);
            }
            if (!response.IsSuccessful)
            {
                var message = "Failed to make a payment through the payment terminal.";
                _printService.PrintInfo(message);
                throw new PaymentActionFailedException(message);
            }

            var responseData = response.Data;

            if (responseData == null)
            {
                var message = "Failed to make a payment through the payment terminal. (Empty Response).";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            var generalData = responseData.GeneralResponse;

            if (generalData == null)
            {
                var message = "Failed to make a payment through the payment terminal. (Empty GeneralResponse).";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            // Status "0001" is handled as partial approval. A return is sent with the same create
            // body before throwing, and its response is ignored.
            if(generalData.StatusCode == "0001")
            {
                var message = "Failed to make a payment through the payment terminal. (Only partial payment available).\nTo successfully pay using this card, you need to create a payment with the amount of the card balance.";
                _paymentClient.Return(createBody);
                
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            // "1001" is reported as a cancellation, kept apart from the generic failure text
            // below.
            if (generalData.StatusCode == "1001")
            {
                var message = "The operation was canceled.";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            if (generalData.StatusCode == "1000" || generalData.DetailedMessage == "busy")
            {
                var message = $"The server is busy right now. Please repeat the operation later or open the payment processing window.";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            // A null status still fails if ResultCode is anything other than "0". The trimmed
            // detail message is appended when present.
            if ((generalData.StatusCode != "0000" && generalData.StatusCode != null) ||
                generalData.ResultCode != "0")
            {
                var message = "Failed to make a payment through the payment terminal.";
                var detailedMessage = generalData.DetailedMessage?.Trim();
                if (!string.IsNullOrWhiteSpace(detailedMessage))
                {
                    message = message + $"\n{detailedMessage}.";
                }
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            var amountsData = responseData.Amounts;

            if (amountsData == null)
            {
                var message = "Failed to make a payment through the payment terminal.(Empty AmountsData).";
                _printService.PrintResponseData(responseData, message);
                throw new PaymentActionFailedException(message);
            }

            // The create body is kept with the result, so Cancel and AdjustTipToPayment can send
            // the same terminal, merchant and amount data later.
            var data = new DejavooPayData
            {
                Amount = amountsData.Amount,
                Fee = amountsData.FeeAmount,
                PreTips = amountsData.TipAmount,
                Last4 = responseData.CardData.Last4,
                CardType = responseData.CardData.CardType,
                AuthCode = responseData.AuthCode,
                BatchNumber = responseData.BatchNumber,
                PaymentType = responseData.PaymentType,
                ReferenceId = responseData.ReferenceId,
                TransactionNumber = responseData.TransactionNumber,
                CreateBody = createBody,
            };

            return data;
        }
    }
}
