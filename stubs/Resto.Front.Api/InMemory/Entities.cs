// Stand-in for iikoFront: a plain in-memory host; its entities (orders, payments, users, devices).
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
    using Resto.Front.Api.UI;

    /// <summary>
    /// Order.Payments and Order.Donations are copied under the sync object shared by all entities
    /// of one host, so a list that is read does not change when the host adds or removes items
    /// later.
    /// </summary>
    internal class Order : IOrder
    {
        private readonly object _sync;

        public Order(object sync, int number, decimal sum, IUser waiter)
        {
            _sync = sync;
            Number = number;
            ResultSum = sum;
            Waiter = waiter;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; }
        public OrderStatus Status { get; set; }
        public IUser Waiter { get; }
        public DateTime? CloseTime { get; set; }
        public decimal ResultSum { get; }
        internal List<PaymentItem> PaymentList { get; } = new List<PaymentItem>();
        internal List<PaymentItem> DonationList { get; } = new List<PaymentItem>();

        public IReadOnlyList<IPaymentItem> Payments
        {
            get { lock (_sync) return PaymentList.ToList<IPaymentItem>(); }
        }

        public IReadOnlyList<IPaymentItem> Donations
        {
            get { lock (_sync) return DonationList.ToList<IPaymentItem>(); }
        }
    }

    internal sealed class DeliveryOrder : Order, IDeliveryOrder
    {
        public DeliveryOrder(object sync, int number, decimal sum, IUser waiter) : base(sync, number, sum, waiter) { }
    }

    internal sealed class PaymentItem : IPaymentItem
    {
        public PaymentItem(IPaymentType type, decimal sum, object additionalData)
        {
            Type = type;
            Sum = sum;
            AdditionalData = additionalData;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public decimal Sum { get; }
        public IPaymentType Type { get; }
        public object AdditionalData { get; set; }
    }

    internal sealed class PaymentType : IPaymentType
    {
        public PaymentType(string name, PaymentTypeKind kind)
        {
            Name = name;
            Kind = kind;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public PaymentTypeKind Kind { get; }
    }

    internal sealed class DonationType : IDonationType
    {
        public DonationType(string name, params IPaymentType[] paymentTypes)
        {
            Name = name;
            PaymentTypes = paymentTypes;
        }

        public string Name { get; }
        public IReadOnlyList<IPaymentType> PaymentTypes { get; }
    }

    internal sealed class User : IUser
    {
        public User(string name, string pin)
        {
            Name = name;
            Pin = pin;
        }

        public string Name { get; }
        public string Pin { get; }
    }

    internal sealed class Credentials : ICredentials
    {
        public Credentials(User user) => User = user;

        public User User { get; }
    }

    internal sealed class Restaurant : IRestaurant
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    internal sealed class PointOfSale : IPointOfSale { }

    internal sealed class CashRegister : ICashRegisterInfo
    {
        public string FriendlyName { get; set; }
        public string SerialNumber { get; set; }
    }

    internal sealed class CafeSession : ICafeSession
    {
        public int Number { get; set; }
    }

    internal sealed class PrinterRef : IPrinterRef { }

    internal sealed class ReceiptPrinter : IReceiptPrinter { }

    internal sealed class PaymentDataContext : IPaymentDataContext
    {
        private string _data;

        public PaymentDataContext(string data = null) => _data = data;

        public string GetCustomData() => _data;

        public void SetCustomData(string data) => _data = data;
    }

    internal sealed class IntegrationService : IPluginIntegrationService
    {
        private readonly string _configsDirectory;

        public IntegrationService(string configsDirectory) => _configsDirectory = configsDirectory;

        public string GetConfigsDirectoryPath() => _configsDirectory;
    }

    internal sealed class ViewManager : IViewManager
    {
        private readonly Action<string> _popup;
        private readonly IUser _admin;

        public ViewManager(Action<string> popup, IUser admin)
        {
            _popup = popup;
            _admin = admin;
        }

        /// <summary>
        /// This stub shows no dialog: the text goes to the popup action, which the host keeps in
        /// its Popups list. iikoFront shows the popup to the cashier.
        /// </summary>
        public void ShowOkPopup(string title, string message) => _popup($"{title}: {message}");

        public void ShowErrorPopup(string message) => _popup($"Error: {message}");

        /// <summary>
        /// This stub asks for nothing and ignores both arguments: it always returns the admin given
        /// to the constructor and never null, unlike the interface, which asks for the PIN of a
        /// user who has the permission.
        /// </summary>
        public IUser ShowCheckPermissionPopup(string permissionCode, bool showConfirmPopupAnyway) => _admin;
    }

    internal sealed class Registration : IDisposable
    {
        private Action _remove;

        public Registration(Action remove) => _remove = remove;

        public void Dispose()
        {
            _remove?.Invoke();
            _remove = null;
        }
    }
}
