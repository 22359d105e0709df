using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Autofac;
using Clients.Dejavoo.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Services.Configs;
using Plugin.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Serilog;
using Xunit;

namespace Plugin.App.Tests
{
    /// <summary>
    /// One test a job, through the plug-in's start, the in-memory host and the SPIn stand-in.
    /// </summary>
    public class JobTests : PluginTest
    {
        [Fact]
        public void StartRegistersWithHostAndDisposeRemovesAll()
        {
            Start();

            // The keys are sorted before they are compared, so the order in which the processors
            // register is not tested. The button captions are compared as listed, so the menu
            // order is tested.
            Assert.Equal(new[] { "dejavoo_card_payment", "dejavoo_fee_payment", "dejavoo_tip_payment" },
                Host.PaymentProcessors.Select(item => item.PaymentSystemKey).OrderBy(key => key));
            Assert.Single(Host.ChequeTaskProcessors);
            Assert.Equal(new[] { "Dejavoo: Configuration", "Dejavoo: Adjustment tips", "Dejavoo: Settle" }, Host.Buttons);

            // After Dispose, every processor, cheque task processor and button must be gone from
            // the host. Plugin is set to null once it has been disposed here.
            Plugin.Dispose();
            Plugin = null;
            Assert.Empty(Host.PaymentProcessors);
            Assert.Empty(Host.ChequeTaskProcessors);
            Assert.Empty(Host.Buttons);
        }

        [Fact]
        public void CardPaymentSavesPayDataAndAddsTipAndFeeDonations()
        {
            Start(spinSettings: "--Spin:TipPercent=10");
            var order = Host.CreateOrder(40m);

            var item = Host.Pay(order.Number, CardPay, 40m);

            var data = PayData(item);
            // The reference sent to the terminal is the payment item's Id, which the host also
            // passes to Pay as the transaction id.
            Assert.Equal(item.Id.ToString(), data.ReferenceId);
            Assert.Equal("1111", data.Last4);
            Assert.Equal("VISA", data.CardType);
            Assert.Equal(1.40m, data.Fee);
            Assert.Equal(4.00m, data.PreTips);
            Assert.Equal(1.40m, Donation(order.Number, "Dejavoo Fee Pay").Sum);
            Assert.Equal(4.00m, Donation(order.Number, "Dejavoo Tip Pay").Sum);
            Assert.Empty(Host.Printed);
        }

        [Fact]
        public void RefundReturnsOnTerminalAndDeletesDonations()
        {
            Start();
            var order = Host.CreateOrder(25m);
            var item = Host.Pay(order.Number, CardPay, 25m);

            // The host hands the processor the custom data that Pay saved on the item, and then
            // removes the item from the order.
            Host.ReturnPayment(order.Number, item);

            Assert.Empty(Host.GetOrder(order.Number).Donations);
            // Indices 1 to 10 ask for the first ten records, and exactly a Sale and then a Return
            // for the full 25.00 must come back.
            var transactions = Client.GetStatusList(new StatusListBody { Tpn = Tpn, Authkey = AuthKey, TransactionFromIndex = 1, TransactionToIndex = 10 }).Data.Transactions;
            Assert.Equal(new[] { "Sale", "Return" }, transactions.Select(transaction => transaction.TransactionType));
            Assert.Equal(25m, transactions[1].Amounts.Amount);
            // The returned item is no longer on the order, so the bill carries no RefID line for
            // it.
            Assert.DoesNotContain("RefID", Host.PrintBill(order.Number));
        }

        [Fact]
        public void TipAndFeePaymentTypesCannotBeAddedManually()
        {
            Start();
            var order = Host.CreateOrder(25m);

            foreach (var type in new[] { "Dejavoo Tip Pay", "Dejavoo Fee Pay" })
            {
                // AddPayment calls the processor's CollectData before Pay. The exception thrown
                // there stops AddPayment before the item is added, which is why the order's
                // Payments list stays empty below.
                var ex = Assert.Throws<PaymentActionFailedException>(() => Host.AddPayment(order.Number, type, 2m));
                Assert.Equal("This payment type cannot be added manually.", ex.Message);
            }
            Assert.Empty(Host.GetOrder(order.Number).Payments);
        }

        [Fact]
        public void BillPrintsMerchantCopyAndReturnsFooterButSkipsRefund()
        {
            Start();
            var order = Host.CreateOrder(25m);
            var item = Host.Pay(order.Number, CardPay, 25m);

            // A refund bill leaves the order open, and only the bill text itself is printed, so
            // Printed holds one entry.
            var refundBill = Host.PrintBill(order.Number, isRefund: true);
            Assert.DoesNotContain("RefID", refundBill);
            Assert.Single(Host.Printed);

            var bill = Host.PrintBill(order.Number);
            Assert.Contains($"RefID:{item.Id}", bill);
            Assert.Contains("CREDIT VISA", bill);
            // During the second bill, the cheque task processor runs before the bill is printed,
            // so Printed is refund bill, merchant copy, bill. The order is the first one created
            // in this host, so its number is 1 and the copy shows "CHECK #1".
            var copy = Host.Printed[1];
            Assert.Contains("MERCHANT COPY", copy);
            Assert.Contains("CHECK #1", copy);
            Assert.Contains($"RefID:{item.Id}", copy);
        }

        [Fact]
        public void ConfiguratorSavesTerminalsThatANewReadReturns()
        {
            Start();
            // The named parameter supplies the host's view manager to the view model's
            // constructor.
            var viewModel = Plugin.Container.Resolve<DejavooConfiguratorViewModel>(new NamedParameter("viewManager", Host.ViewManager));
            Assert.Equal(Server, viewModel.Server);

            // The added terminal lands at index 1. The server address gets a trailing slash to
            // show that it is saved as typed.
            viewModel.AddTerminalCommand.Execute().Subscribe();
            viewModel.Terminals[1].Tpn = "SECONDTPN";
            viewModel.Terminals[1].AuthKey = "SecondKey";
            viewModel.Server = Server + "/";
            viewModel.SaveCommand.Execute().Subscribe();

            // A new service with its own empty cache reads the configuration anew, so what it sees
            // is what Save stored, not the view model's values.
            var config = new DejavooConfigurationService(PluginContext.Integration, new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))), Log.Logger).Get();
            Assert.Equal(Server + "/", config.Server);
            Assert.Equal(new[] { Tpn, "SECONDTPN" }, config.Terminals.Select(terminal => terminal.Tpn));
            Assert.Equal("SecondKey", config.Terminals[1].AuthKey);
            // The terminal that was there first stays the main one.
            Assert.True(config.Terminals[0].IsMain);
        }

        [Fact]
        public void TipsAdjustmentSetsTipOnTerminalAndTipDonation()
        {
            Start();
            var order = Host.CreateOrder(25m);
            var item = Host.Pay(order.Number, CardPay, 25m);
            // The bill is printed, and so the order is closed, before the tips view is resolved.
            // The view must then list exactly this one payment.
            Host.PrintBill(order.Number);
            var viewModel = Plugin.Container.Resolve<AdjustmentTipsViewModel>(new NamedParameter("viewManager", Host.ViewManager));
            var payment = Assert.Single(viewModel.Payments);

            payment.Tip = 3m;
            payment.IsSelect = true;
            viewModel.AdjustCommand.Execute().Subscribe();

            // An empty Popups list means that no error popup was shown during the adjustment.
            Assert.Empty(Host.Popups);
            var status = Client.GetStatus(new StatusBody { Tpn = Tpn, Authkey = AuthKey, ReferenceId = item.Id.ToString() }).Data;
            Assert.Equal(3m, status.Amounts.TipAmount);
            Assert.Equal(3m, Donation(order.Number, "Dejavoo Tip Pay").Sum);
        }

        [Fact]
        public void SettleClosesTheTerminalBatch()
        {
            Start();
            // The first payment lands in batch 1. Settle closes that batch, so the payment made
            // after it is in batch 2.
            var first = PayData(Host.Pay(Host.CreateOrder(10m).Number, CardPay, 10m));

            Host.PressButton("Dejavoo: Settle");

            var second = PayData(Host.Pay(Host.CreateOrder(10m).Number, CardPay, 10m));
            Assert.Equal("1", first.BatchNumber);
            Assert.Equal("2", second.BatchNumber);
        }

        [Fact]
        public void RemotePayTurnsTerminalSaleIntoDeliveryOrderPayment()
        {
            Start();
            var order = Host.CreateDeliveryOrder(40m);
            // The sale is started on the terminal, not through the host: 40.00 with a 5.00 tip, a
            // reference of "terminal-sale" and the delivery order's number as text. The plug-in
            // must find this sale on its own and attach it to the order.
            var sale = Client.Sale(new DejavooBody(Tpn, AuthKey, 40m, "terminal-sale", order.Number.ToString(), 5m, "Credit")).Data;

            // The fee donation serves as the sign that the sale has been attached. The loop checks
            // every 500 ms and stops after one RemotePayPeriod plus 10 seconds, after which the
            // asserts below fail.
            var deadline = DateTime.Now + DejavooPlugin.RemotePayPeriod + TimeSpan.FromSeconds(10);
            while (Donation(order.Number, "Dejavoo Fee Pay") == null && DateTime.Now < deadline)
                Thread.Sleep(500);

            var payment = Assert.Single(Host.GetOrder(order.Number).Payments);
            Assert.Equal(CardPay, payment.Type.Name);
            Assert.Equal(40m, payment.Sum);
            Assert.Equal("terminal-sale", PayData(payment).ReferenceId);
            Assert.Equal(5m, Donation(order.Number, "Dejavoo Tip Pay").Sum);
            // The fee donation must equal the fee amount that the terminal reported for the sale.
            Assert.Equal(sale.Amounts.FeeAmount, Donation(order.Number, "Dejavoo Fee Pay").Sum);
        }
    }
}
