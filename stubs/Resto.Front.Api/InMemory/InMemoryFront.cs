// Stand-in for iikoFront: a plain in-memory host that does iikoFront's part (orders, payments, bills, the plug-ins menu).
namespace Resto.Front.Api.InMemory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Resto.Front.Api.Data.Device;
    using Resto.Front.Api.Data.Device.Tasks;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Print;
    using Resto.Front.Api.Devices;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.UI;

    /// <summary>A plain iikoFront in memory: a restaurant, users, payment and donation types, orders, a receipt printer.</summary>
    public sealed class InMemoryFront
    {
        private readonly InMemoryOperationService _operations;
        private readonly Action<string> _output;
        private readonly ReceiptPrinter _printer = new ReceiptPrinter();
        private int _lastNumber;

        /// <summary>Creates the host and sets <see cref="PluginContext.Operations"/> and <see cref="PluginContext.Integration"/>.</summary>
        /// <param name="configsDirectory">What <see cref="IPluginIntegrationService.GetConfigsDirectoryPath"/> returns.</param>
        /// <param name="userPin">The PIN of the cashier (an admin).</param>
        /// <param name="output">Where printed documents and popups are written too, if given.</param>
        public InMemoryFront(string configsDirectory, string userPin, Action<string> output = null)
        {
            _output = output;
            _operations = new InMemoryOperationService(userPin, text => Record(Printed, text));
            ViewManager = new ViewManager(text => Record(Popups, text), _operations.Admin);
            PluginContext.Operations = _operations;
            PluginContext.Integration = new IntegrationService(configsDirectory);
        }

        /// <summary>The operation service the plug-in gets.</summary>
        public IOperationService Operations => _operations;

        /// <summary>The popups: OK and error popups are kept in <see cref="Popups"/>; the permission check returns the admin.</summary>
        public IViewManager ViewManager { get; }

        /// <summary>Each printed document as plain text.</summary>
        public List<string> Printed { get; } = new List<string>();

        /// <summary>Each popup shown, as "title: message".</summary>
        public List<string> Popups { get; } = new List<string>();

        /// <summary>The registered payment processors.</summary>
        public IReadOnlyList<IPaymentProcessor> PaymentProcessors
        {
            get { lock (_operations.Sync) return _operations.PaymentProcessors.ToList(); }
        }

        /// <summary>The registered cheque task processors.</summary>
        public IReadOnlyList<IChequeTaskProcessor> ChequeTaskProcessors
        {
            get { lock (_operations.Sync) return _operations.ChequeTaskProcessors.ToList(); }
        }

        /// <summary>The captions of the plug-ins menu buttons.</summary>
        public IReadOnlyList<string> Buttons
        {
            get { lock (_operations.Sync) return _operations.Buttons.Select(button => button.Key).ToList(); }
        }

        /// <summary>Creates an order (New) for the sum.</summary>
        public IOrder CreateOrder(decimal sum) => Add(number => new Order(_operations.Sync, number, sum, _operations.Waiter));

        /// <summary>Creates a delivery order (New) for the sum.</summary>
        public IDeliveryOrder CreateDeliveryOrder(decimal sum) => (IDeliveryOrder)Add(number => new DeliveryOrder(_operations.Sync, number, sum, _operations.Waiter));

        /// <summary>Returns the order with the number; throws <see cref="EntityNotFoundException"/> when absent.</summary>
        public IOrder GetOrder(int number)
        {
            lock (_operations.Sync)
            {
                return _operations.Orders.FirstOrDefault(item => item.Number == number) ?? throw new EntityNotFoundException($"Order #{number} not found.");
            }
        }

        /// <summary>Pays the order: adds the payment item, then calls the bound processor's Pay; a failed payment is removed.</summary>
        public IPaymentItem Pay(int orderNumber, string paymentTypeName, decimal sum) =>
            Pay((Order)GetOrder(orderNumber), FindType(paymentTypeName), sum, new PaymentDataContext());

        /// <summary>Adds a payment manually: the bound processor's CollectData first, then as <see cref="Pay(int, string, decimal)"/>.</summary>
        public IPaymentItem AddPayment(int orderNumber, string paymentTypeName, decimal sum)
        {
            var order = (Order)GetOrder(orderNumber);
            var type = FindType(paymentTypeName);
            var context = new PaymentDataContext();
            FindProcessor(type)?.CollectData(order.Id, type.Id, _operations.Admin, _printer, ViewManager, context);
            return Pay(order, type, sum, context);
        }

        /// <summary>Returns the payment through its processor (with the item's saved custom data), then removes it from the order.</summary>
        public void ReturnPayment(int orderNumber, IPaymentItem item)
        {
            var order = (Order)GetOrder(orderNumber);
            var context = new PaymentDataContext((item.AdditionalData as ExternalPaymentItemAdditionalData)?.CustomData);
            FindProcessor(item.Type)?.ReturnPayment(item.Sum, order.Id, item.Type.Id, item.Id, _operations.PointOfSale, _operations.Admin,
                                                    _printer, ViewManager, context);
            lock (_operations.Sync) order.PaymentList.RemoveAll(payment => payment.Id == item.Id);
        }

        /// <summary>Prints the bill with what the cheque task processors add, returns its text and, unless a refund, closes the order.</summary>
        public string PrintBill(int orderNumber, bool isRefund = false)
        {
            var order = (Order)GetOrder(orderNumber);
            var payments = order.Payments;
            var task = new ChequeTask
            {
                OrderId = order.Id,
                OrderNumber = order.Number,
                ResultSum = order.ResultSum,
                IsRefund = isRefund,
                CashierName = _operations.Admin.Name,
                OperationTime = DateTime.Now,
                CashPayments = payments.Where(item => item.Type.Kind == PaymentTypeKind.Cash).Select(ToChequePayment).ToList(),
                CardPayments = payments.Where(item => item.Type.Kind != PaymentTypeKind.Cash).Select(ToChequePayment).ToList(),
            };

            var afterCheque = new List<Document>();
            foreach (var processor in ChequeTaskProcessors)
            {
                var extensions = new CashRegisterChequeExtensions { BeforeCheque = new List<Document>(), AfterCheque = new List<Document>() };
                var result = processor.BeforeDoCheckAction(task, _operations.CashRegister, extensions, ViewManager);
                afterCheque.AddRange(result?.AfterCheque ?? Enumerable.Empty<Document>());
            }

            var restaurant = _operations.Restaurant;
            var markup = new XElement("left",
                new XElement("center", new XElement("f2", restaurant.Name)),
                new XElement("center", restaurant.Address),
                new XElement("line"),
                new XElement("center", new XElement("f2", $"Bill #{order.Number}")),
                new XElement("pair", new XAttribute("left", "Sum"), new XAttribute("right", $"{order.ResultSum:F2}")),
                new XElement("line"),
                order.Payments.Concat(order.Donations).Select(item =>
                    new XElement("pair", new XAttribute("left", item.Type.Name), new XAttribute("right", $"{item.Sum:F2}"))),
                afterCheque.Where(document => document?.Markup != null).Select(document => new object[] { new XElement("np"), document.Markup }));
            var text = _operations.PrintText(new Document { Markup = markup });

            if (!isRefund)
            {
                lock (_operations.Sync)
                {
                    order.Status = OrderStatus.Closed;
                    order.CloseTime = DateTime.Now;
                }
            }

            return text;
        }

        /// <summary>Invokes the callback of the plug-ins menu button; throws when there is no such button.</summary>
        public void PressButton(string caption)
        {
            Action<(IViewManager vm, IReceiptPrinter printer)> callback;
            lock (_operations.Sync)
            {
                callback = _operations.Buttons.FirstOrDefault(button => button.Key == caption).Value
                           ?? throw new InvalidOperationException($"No plug-ins menu button \"{caption}\".");
            }

            callback((ViewManager, _printer));
        }

        private IOrder Add(Func<int, Order> create)
        {
            lock (_operations.Sync)
            {
                var order = create(++_lastNumber);
                _operations.Orders.Add(order);
                return order;
            }
        }

        private IPaymentItem Pay(Order order, PaymentType type, decimal sum, PaymentDataContext context)
        {
            var item = new PaymentItem(type, sum, null);
            lock (_operations.Sync) order.PaymentList.Add(item);
            var processor = FindProcessor(type);
            if (processor == null) return item;

            try
            {
                processor.Pay(sum, order, item, item.Id, _operations.PointOfSale, _operations.Admin, _operations, _printer, ViewManager, context);
            }
            catch (PaymentActionFailedException)
            {
                lock (_operations.Sync) order.PaymentList.Remove(item);
                throw;
            }

            item.AdditionalData = new ExternalPaymentItemAdditionalData { CustomData = context.GetCustomData() };
            return item;
        }

        private PaymentType FindType(string name) =>
            _operations.PaymentTypes.FirstOrDefault(item => item.Name == name) ?? throw new EntityNotFoundException($"Payment type \"{name}\" not found.");

        private IPaymentProcessor FindProcessor(IPaymentType type)
        {
            var key = _operations.GetPaymentSystemKey(type);
            return key.Length == 0 ? null : PaymentProcessors.FirstOrDefault(item => item.PaymentSystemKey == key);
        }

        private static ChequePayment ToChequePayment(IPaymentItem item) => new ChequePayment { Name = item.Type.Name, Sum = item.Sum };

        private void Record(List<string> list, string text)
        {
            lock (list) list.Add(text);
            _output?.Invoke(text);
        }
    }
}
