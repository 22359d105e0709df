// Stand-in for iikoFront: a plain in-memory host; its operation service (what PluginContext.Operations gives the plug-in).
namespace Resto.Front.Api.InMemory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Resto.Front.Api.Data.Device;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Print;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Devices;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.UI;

    /// <summary>iikoFront's operations kept in memory; every list is guarded by <see cref="Sync"/>.</summary>
    internal sealed class InMemoryOperationService : IOperationService
    {
        private readonly Action<string> _printed;
        private readonly Dictionary<Guid, string> _paymentSystemKeys = new Dictionary<Guid, string>();

        public InMemoryOperationService(string userPin, Action<string> printed)
        {
            _printed = printed;
            Admin = new User("Admin", userPin);
            Waiter = new User("Waiter", null);
            Users = new List<User> { Admin, Waiter };
            var cash = new PaymentType("Cash", PaymentTypeKind.Cash);
            var card = new PaymentType("Dejavoo Card Pay", PaymentTypeKind.External);
            var tip = new PaymentType("Dejavoo Tip Pay", PaymentTypeKind.External);
            var fee = new PaymentType("Dejavoo Fee Pay", PaymentTypeKind.External);
            PaymentTypes = new List<PaymentType> { cash, card, tip, fee };
            DonationTypes = new List<DonationType> { new DonationType("Tips", tip), new DonationType("Non-cash fee", fee) };
        }

        public object Sync { get; } = new object();
        public User Admin { get; }
        public User Waiter { get; }
        public List<User> Users { get; }
        public Restaurant Restaurant { get; } = new Restaurant { Name = "Demo Restaurant", Address = "1 Main Street, Springfield" };
        public PointOfSale PointOfSale { get; } = new PointOfSale();
        public CashRegister CashRegister { get; } = new CashRegister { FriendlyName = "Front cash register", SerialNumber = "CR-0001" };
        public CafeSession CafeSession { get; } = new CafeSession { Number = 1 };
        public PrinterRef Printer { get; } = new PrinterRef();
        public List<PaymentType> PaymentTypes { get; }
        public List<DonationType> DonationTypes { get; }
        public List<Order> Orders { get; } = new List<Order>();
        public List<IPaymentProcessor> PaymentProcessors { get; } = new List<IPaymentProcessor>();
        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();
        public List<KeyValuePair<string, Action<(IViewManager vm, IReceiptPrinter printer)>>> Buttons { get; } =
            new List<KeyValuePair<string, Action<(IViewManager vm, IReceiptPrinter printer)>>>();

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder = false)
        {
            if (paymentProcessor == null) throw new ArgumentNullException(nameof(paymentProcessor));
            lock (Sync)
            {
                PaymentProcessors.Add(paymentProcessor);
                var type = PaymentTypes.FirstOrDefault(item => item.Name == paymentProcessor.PaymentSystemName);
                if (type != null) _paymentSystemKeys[type.Id] = paymentProcessor.PaymentSystemKey;
                return new Registration(() =>
                {
                    lock (Sync)
                    {
                        PaymentProcessors.Remove(paymentProcessor);
                        if (type != null) _paymentSystemKeys.Remove(type.Id);
                    }
                });
            }
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor)
        {
            if (chequeTaskProcessor == null) throw new ArgumentNullException(nameof(chequeTaskProcessor));
            lock (Sync) ChequeTaskProcessors.Add(chequeTaskProcessor);
            return new Registration(() => { lock (Sync) ChequeTaskProcessors.Remove(chequeTaskProcessor); });
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            var button = new KeyValuePair<string, Action<(IViewManager vm, IReceiptPrinter printer)>>(caption, callback);
            lock (Sync) Buttons.Add(button);
            return new Registration(() => { lock (Sync) Buttons.Remove(button); });
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            var user = string.IsNullOrEmpty(pin) ? null : Users.FirstOrDefault(item => item.Pin == pin);
            if (user == null) throw new AuthenticationException("No user has this PIN.");
            return new Credentials(user);
        }

        public IRestaurant GetHostRestaurant() => Restaurant;

        public IOrder TryGetOrderById(Guid orderId)
        {
            lock (Sync) return Orders.FirstOrDefault(item => item.Id == orderId);
        }

        public IOrder GetOrderById(Guid orderId) => TryGetOrderById(orderId) ?? throw new EntityNotFoundException($"Order {orderId} not found.");

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool excludeDeliveryOrders = false)
        {
            lock (Sync)
            {
                return Orders.Where(item => includeDeleted || item.Status != OrderStatus.Deleted)
                    .Where(item => !excludeDeliveryOrders || !(item is IDeliveryOrder))
                    .ToList<IOrder>();
            }
        }

        public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted = false)
        {
            lock (Sync)
            {
                return Orders.OfType<IDeliveryOrder>().Where(item => includeDeleted || item.Status != OrderStatus.Deleted).ToList();
            }
        }

        public IDeliveryOrder TryGetDeliveryOrderById(Guid orderId) => TryGetOrderById(orderId) as IDeliveryOrder;

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes.ToList<IPaymentType>();

        public IPaymentType GetPaymentTypeById(Guid paymentTypeId) =>
            PaymentTypes.FirstOrDefault(item => item.Id == paymentTypeId) ?? throw new EntityNotFoundException($"Payment type {paymentTypeId} not found.");

        public string GetPaymentSystemKey(IPaymentType paymentType)
        {
            lock (Sync) return paymentType != null && _paymentSystemKeys.TryGetValue(paymentType.Id, out var key) ? key : string.Empty;
        }

        /// <summary>
        /// The order is ignored and every donation type is returned, while iikoFront returns only
        /// the types compatible with that order.
        /// </summary>
        public IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order) => DonationTypes.ToList<IDonationType>();

        public IPaymentItem AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType,
                                        IPaymentItemAdditionalData additionalData, bool isProcessed, decimal donationSum)
        {
            CheckCredentials(credentials);
            if (donationType == null || !donationType.PaymentTypes.Any(item => item.Id == paymentType?.Id))
                throw new ArgumentException("The payment type does not belong to the donation type.");
            var item = new PaymentItem(paymentType, donationSum, additionalData);
            lock (Sync) Live(order).DonationList.Add(item);
            return item;
        }

        public void DeleteDonation(ICredentials credentials, IOrder order, IPaymentItem donationItem)
        {
            CheckCredentials(credentials);
            lock (Sync)
            {
                if (Live(order).DonationList.RemoveAll(item => item.Id == donationItem?.Id) == 0)
                    throw new EntityNotFoundException($"Donation {donationItem?.Id} not found.");
            }
        }

        /// <summary>The hook of <see cref="Extensions.OperationServiceExtensions.AddPreliminaryPaymentItem"/>.</summary>
        internal IPaymentItem AddPreliminaryPaymentItem(decimal paymentSum, IPaymentItemAdditionalData additionalData,
                                                        IPaymentType paymentType, IDeliveryOrder order, ICredentials credentials)
        {
            CheckCredentials(credentials);
            var item = new PaymentItem(paymentType, paymentSum, additionalData);
            lock (Sync)
            {
                if (!(Live(order) is DeliveryOrder delivery)) throw new EntityNotFoundException("Delivery order not found.");
                delivery.PaymentList.Add(item);
            }
            return item;
        }

        /// <summary>
        /// The cash register argument is ignored and this one session object is returned for any
        /// register, while iikoFront looks up the session of the register it is given.
        /// </summary>
        public ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister) => CafeSession;

        /// <summary>
        /// raiseEventOnFailure is ignored and the same printer is returned for receipts, bills,
        /// documents and reports, while iikoFront returns the printer set up for each of these
        /// roles.
        /// </summary>
        public IPrinterRef TryGetReceiptChequePrinter(bool raiseEventOnFailure) => Printer;

        public IPrinterRef TryGetBillPrinter(bool raiseEventOnFailure) => Printer;

        public IPrinterRef TryGetDocumentPrinter(bool raiseEventOnFailure) => Printer;

        public IPrinterRef GetReportPrinter() => Printer;

        /// <summary>
        /// The printer argument is ignored and the result is always true: the document is only
        /// rendered as text and passed to the callback given to the constructor, while iikoFront
        /// sends the document to the given printer.
        /// </summary>
        public bool Print(IPrinterRef printer, Document document)
        {
            PrintText(document);
            return true;
        }

        /// <summary>Renders the document as plain text, records it as printed and returns the text.</summary>
        internal string PrintText(Document document)
        {
            var text = ReceiptRenderer.Render(document?.Markup);
            _printed(text);
            return text;
        }

        /// <summary>Returns the live order with the id of the given one; call under <see cref="Sync"/>.</summary>
        internal Order Live(IOrder order) =>
            Orders.FirstOrDefault(item => item.Id == order?.Id) ?? throw new EntityNotFoundException($"Order {order?.Id} not found.");

        private static void CheckCredentials(ICredentials credentials)
        {
            if (!(credentials is Credentials)) throw new AuthenticationException("No credentials.");
        }
    }
}
