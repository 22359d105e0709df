/*
 * Checks receipt-building and pay-data helpers directly, with no host or server. Pairs flattens a
 * receipt element's "pair" children into "left=right" strings for comparison. Item is a minimal
 * IPaymentItem that holds only additional data, so GetAdditionalData can be fed each kind of data.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Plugin.App.Extensions;
using Plugin.App.Helpers;
using Plugin.App.Models;
using Resto.Front.Api.Data.Payments;
using Xunit;

namespace Plugin.App.Tests
{
    /// <summary>
    /// The receipt and pay data rules that need no host.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Returns pairs in document order, so the assertions also check line order.
        /// </summary>
        private static string[] Pairs(XElement element) =>
            element.Elements("pair").Select(pair => $"{pair.Attribute("left").Value}={pair.Attribute("right").Value}").ToArray();

        [Fact]
        public void AmountLinesShowOnlyPositiveAmountsAndTheirTotal()
        {
            var withAll = new XElement("left");
            // Arguments are tip, fee and order amount; the total line is their sum, 2 + 0.88 + 25
            // = 27.88.
            withAll.AddAmountsData(2m, 0.88m, 25m);
            var withoutTipAndFee = new XElement("left");
            // Zero tip and fee produce no lines at all, leaving only the amount and the total.
            withoutTipAndFee.AddAmountsData(0m, 0m, 10m);

            Assert.Equal(new[] { "TIP AMOUNT=USD $2.00", "NON-CASH ADJ. FEE AMOUNT=USD $0.88", "ORDER PAYMENT AMOUNT=USD $25.00", "TOTAL AMOUNT=USD $27.88" },
                Pairs(withAll));
            Assert.Equal(new[] { "ORDER PAYMENT AMOUNT=USD $10.00", "TOTAL AMOUNT=USD $10.00" }, Pairs(withoutTipAndFee));
        }

        [Fact]
        public void TipTableIsShownOnlyWithoutPreTip()
        {
            var withoutPreTip = new XElement("left");
            withoutPreTip.AddTipAreaForManuallySpecifying(new DejavooPayData { Amount = 25m, Fee = 0.88m });
            var withPreTip = new XElement("left");
            withPreTip.AddTipAreaForManuallySpecifying(new DejavooPayData { Amount = 25m, Fee = 0.88m, PreTips = 2m });
            var withoutData = new XElement("left");
            withoutData.AddTipAreaForManuallySpecifying(null);

            // The table cells are read row by row, five cells per row.
            var cells = withoutPreTip.Element("table").Element("cells").Elements("ct").Select(cell => cell.Value).ToArray();
            // The second row is the 15% suggestion: tip 25 × 0.15 = 3.75, and total 25 + 0.88 +
            // 3.75 = 29.63.
            Assert.Equal(new[] { "", "15%", "$3.75", "$29.63", "" }, cells.Skip(5).Take(5));
            // Skipping 15 cells gives the 20% row: tip 5.00, and total 25 + 0.88 + 5.00 = 30.88.
            Assert.Equal(new[] { "", "20%", "$5.00", "$30.88", "" }, cells.Skip(15));
            Assert.Contains("TIP AMT=$_____,___", Pairs(withoutPreTip));
            Assert.Null(withPreTip.Element("table"));
            // With a tip already given, neither the table nor any blank tip lines are added; only
            // the signature line remains.
            Assert.Empty(Pairs(withPreTip));
            Assert.Contains(withPreTip.Elements("center"), center => center.Value == "signature");
            // With no pay data, blank tip and total lines are still printed for handwriting.
            Assert.Equal(new[] { "TIP AMT=$_____,___", "TOTAL AMT=$_____,___" }, Pairs(withoutData));
            Assert.Contains(withoutData.Elements("center"), center => center.Value == "signature");
        }

        [Fact]
        public void AdditionalDataIsReadFromEachKindOfPaymentData()
        {
            const string json = "{\"ReferenceId\":\"ref-1\"}";

            // The same JSON is found in CustomData of external payment data, in CardNumber of card
            // payment data, or as a plain string.
            Assert.Equal("ref-1", new Item(new ExternalPaymentItemAdditionalData { CustomData = json }).GetAdditionalData<DejavooPayData>().ReferenceId);
            Assert.Equal("ref-1", new Item(new CardPaymentItemAdditionalData { CardNumber = json }).GetAdditionalData<DejavooPayData>().ReferenceId);
            Assert.Equal("ref-1", new Item(json).GetAdditionalData<DejavooPayData>().ReferenceId);
            // Each of these yields null rather than throwing: external data with no CustomData,
            // data of an unrelated type, or a null item.
            Assert.Null(new Item(new ExternalPaymentItemAdditionalData()).GetAdditionalData<DejavooPayData>());
            Assert.Null(new Item(42).GetAdditionalData<DejavooPayData>());
            Assert.Null(((IPaymentItem)null).GetAdditionalData<DejavooPayData>());
        }

        /// <summary>
        /// Only AdditionalData is meaningful; Sum is zero, Type is null, and each instance gets a
        /// new Id.
        /// </summary>
        private sealed class Item : IPaymentItem
        {
            public Item(object additionalData) => AdditionalData = additionalData;

            public Guid Id { get; } = Guid.NewGuid();

            public decimal Sum => 0m;

            public IPaymentType Type => null;

            public object AdditionalData { get; }
        }
    }
}
