/*
 * Tests the card payment's error paths and the case of two payments on one order. Each test calls
 * Start from PluginTest with a different setup, drives the in-memory host, and then checks four
 * things: the thrown exception, the printed slips, the order's payments and its donations. Fee
 * donations are checked per payment, and the last test restarts the plug-in on a host that lacks
 * the card payment type.
 */
using System.Linq;
using Autofac;
using Plugin.App.Interfaces;
using Resto.Front.Api.Exceptions;
using Xunit;

namespace Plugin.App.Tests
{
    /// <summary>
    /// The error paths and the combined payment that the card payment rests on.
    /// </summary>
    public class PaymentErrorTests : PluginTest
    {
        [Fact]
        public void PaymentWithoutMainTerminalFailsWithSlip()
        {
            // With no terminal marked as main, the payment fails before any payment item is kept,
            // but a slip with the reason is still printed.
            Start(isMain: false);
            var order = Host.CreateOrder(25m);

            var ex = Assert.Throws<PaymentActionFailedException>(() => Host.Pay(order.Number, CardPay, 25m));

            // The message carries the attempted sum as a prefix, here 25.
            Assert.Equal("[SUM:25] Payment: The payment terminal is not configured.", ex.Message);
            Assert.Contains("The payment terminal is not configured.", Assert.Single(Host.Printed));
            Assert.Empty(Host.GetOrder(order.Number).Payments);
        }

        [Fact]
        public void PaymentWithWrongAuthKeyIsDeclinedWithSlip()
        {
            // The SpinServer process declines the wrong key with code 1015, and that code must
            // reach both the exception and the slip.
            Start(authKey: "WrongKey");
            var order = Host.CreateOrder(25m);

            var ex = Assert.Throws<PaymentActionFailedException>(() => Host.Pay(order.Number, CardPay, 25m));

            Assert.Contains("Invalid Tpn or Authkey", ex.Message);
            Assert.Contains(Host.Printed, slip => slip.Contains("INVALID TPN OR AUTHKEY") && slip.Contains("Code: 1015"));
            Assert.Empty(Host.GetOrder(order.Number).Payments);
            // A declined payment must leave no fee donation behind.
            Assert.Empty(Host.GetOrder(order.Number).Donations);
        }

        [Fact]
        public void TwoCardPaymentsPrintSlipsAndFooterListsBoth()
        {
            Start();
            var order = Host.CreateOrder(25m);

            var first = Host.Pay(order.Number, CardPay, 10m);
            // No slip is printed for the first partial payment.
            Assert.Empty(Host.Printed);
            var second = Host.Pay(order.Number, CardPay, 15m);

            Assert.Equal(2, Host.Printed.Count);
            Assert.Contains("CUSTOMER COPY", Host.Printed[0]);
            Assert.Contains("MERCHANT COPY", Host.Printed[1]);
            // Both slips carry the second payment's RefID, while the bill footer lists the first
            // payment's RefID too.
            Assert.All(Host.Printed, slip => Assert.Contains($"RefID:{second.Id}", slip));
            var bill = Host.PrintBill(order.Number);
            Assert.Contains($"RefID:{first.Id}", bill);
            Assert.Contains($"RefID:{second.Id}", bill);
            // Each payment adds its own fee donation, in payment order: 0.35 for the 10 payment
            // and 0.53 for the 15 payment.
            Assert.Equal(new[] { 0.35m, 0.53m }, Host.GetOrder(order.Number).Donations.Select(item => item.Sum));
        }

        [Fact]
        public void PaymentAndRefundWithoutTipTypeAddAndDeleteTheFee()
        {
            // Without the tip payment type the payment still goes through: the tip reads as 0 and
            // the fee is still 0.88.
            Start(missingPaymentType: "Dejavoo Tip Pay");
            var order = Host.CreateOrder(25m);

            var item = Host.Pay(order.Number, CardPay, 25m);

            var payments = Plugin.Container.Resolve<IPaymentsService>();
            Assert.Equal(0m, payments.GetTip(order, item));
            Assert.Equal(0.88m, payments.GetFee(order, item));
            Host.ReturnPayment(order.Number, item);
            // Returning the payment deletes the fee donation again and prints no slip.
            Assert.Empty(Host.GetOrder(order.Number).Donations);
            Assert.Empty(Host.Printed);
        }

        [Fact]
        public void StartWithoutCardTypeSkipsPaymentsOfOpenOrders()
        {
            Start(missingPaymentType: CardPay);
            Host.AddPayment(Host.CreateOrder(25m).Number, "Cash", 25m);
            Plugin.Dispose();

            // Assigning to Plugin means the base Dispose disposes this second instance; after the
            // restart only one cheque task processor is registered.
            Plugin = new DejavooPlugin();

            Assert.Single(Host.ChequeTaskProcessors);
        }
    }
}
