/*
 * Builds receipt markup for Dejavoo card payments by appending XElement nodes such as pair, left,
 * center, f2, np, line and table to an element the caller passes in. AddPaymentData and
 * AddResponseData print transaction details, and both send the money figures through
 * AddAmountsData, which prints the tip, fee, base amount and their sum. AddResponseData begins
 * with the restaurant header from AddRestaurantData and a merchant-copy title.
 * AddTipAreaForManuallySpecifying adds blank tip and total fields, a signature line and a
 * suggested-tip table when no tip was taken beforehand. The methods only append, so the order of
 * calls sets the order of lines on the receipt.
 */
using System;
using System.Linq;
using Plugin.App.Models;
using System.Xml.Linq;
using Clients.Dejavoo.Models;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Helpers
{
    /// <summary>
    /// A class containing helper methods for working with a receipt.
    /// </summary>
    public static class ReceiptHelpers
    {
        /// <summary>
        /// Adds a payment-related data to the specified element.
        /// </summary>
        /// <param name="result">The specified element.</param>
        /// <param name="order">The specified order.</param>
        /// <param name="additionalData">The payment transaction object returned by the Dejavoo API.</param>
        public static void AddPaymentData(this XElement result, IOrder order, DejavooPayData? additionalData)
        {
            // When the pay data is null nothing is added, and the order is only read inside this
            // branch.
            if (additionalData != null)
            {
                // Missing values become empty strings so no XAttribute is built with a null value,
                // which its constructor rejects.
                string paymentType = additionalData.PaymentType?.ToUpper() ?? string.Empty;
                string cardType = additionalData.CardType?.ToUpper() ?? string.Empty;
                // The asterisk is always added here, so a missing Last4 prints a lone "*".
                // AddResponseData adds the asterisk only when digits are present.
                string last4 = "*" + (additionalData.Last4 ?? string.Empty);
                string reference = additionalData.ReferenceId ?? string.Empty;
                string authCode = additionalData.AuthCode ?? string.Empty;
                string transactionNumber = additionalData.TransactionNumber ?? string.Empty;
                string batchNumber = additionalData.BatchNumber ?? string.Empty;
                string orderNumber = $"{order.Number}";
                // The TPN is read from the request body stored on the pay data and is empty when
                // that body is absent.
                string tpn = additionalData.CreateBody?.Tpn ?? string.Empty;

                decimal tip = additionalData.PreTips;
                decimal fee = additionalData.Fee;
                
                result.Add(new XElement("pair",
                    new XAttribute("left", paymentType + " " + cardType),
                    new XAttribute("right", last4)));
                result.Add(new XElement("pair",
                    new XAttribute("left", "ORDER NUMBER"),
                    new XAttribute("right", "#" + orderNumber)));
                result.Add(new XElement("left",
                    "RefID:" + reference));
                result.Add(new XElement("pair",
                    new XAttribute("left", "Resp:"),
                    new XAttribute("right", "APPROVAL " + authCode)));
                // The amount lines go between the approval line and the transaction/batch line.
                AddAmountsData(result, tip, fee, additionalData.Amount);
                result.Add(new XElement("pair",
                    new XAttribute("left", "Trans #" + transactionNumber + " TPN:" + tpn),
                    new XAttribute("right", "Batch #" + batchNumber)));
            }
        }
        
        /// <summary>
        /// Adds a tip amounts data to the specified element.
        /// </summary>
        /// <param name="result">The specified element.</param>
        /// <param name="tip">The specified tip amount.</param>
        /// <param name="fee">The specified fee amount.</param>
        /// <param name="amount">The specified total amount.</param>
        public static void AddAmountsData(this XElement result, decimal tip, decimal fee, decimal amount)
        {
            // Each line is printed only for a positive value, so zero or negative tips, fees or
            // amounts are left off the receipt.
            if (tip > 0)
            {
                result.Add(new XElement("pair",
                    new XAttribute("left", "TIP AMOUNT"),
                    new XAttribute("right", $"USD ${tip:F2}")));
            }

            if (fee > 0)
            {
                result.Add(new XElement("pair",
                    new XAttribute("left", "NON-CASH ADJ. FEE AMOUNT"),
                    new XAttribute("right", $"USD ${fee:F2}")));
            }

            if (amount > 0)
            {
                result.Add(new XElement("pair",
                    new XAttribute("left", "ORDER PAYMENT AMOUNT"),
                    new XAttribute("right", $"USD ${amount:F2}")));
            }

            // The base amount is printed before this addition, so ORDER PAYMENT AMOUNT shows the
            // value without extras. For example, tip 2.00, fee 0.50 and amount 10.00 give a TOTAL
            // AMOUNT of "USD $12.50".
            amount += fee + tip;
            
            // The total still prints when the base amount is zero but the tip or fee is positive.
            if (amount > 0)
            {
                result.Add(new XElement("pair",
                    new XAttribute("left", "TOTAL AMOUNT"),
                    new XAttribute("right", $"USD ${amount:F2}")));
            }
        }
        
        /// <summary>
        /// Adds a response data to the specified element.
        /// </summary>
        /// <param name="result">The specified element.</param>
        /// <param name="responseData">The response data object returned by the Dejavoo API.</param>
        /// <param name="description">The specified description.</param>
        /// <param name="operationService">The operation service object provided by the iiko API.</param>
        public static void AddResponseData(this XElement result, ResponseData? responseData,
            string? description, IOperationService operationService)
        {
            // The restaurant header is always written first, before any response content.
            result.AddRestaurantData(operationService);

            result.Add(new XElement("center",
                new XElement("f2", "Merchant Copy".ToUpper())));
            // With no response, a non-blank description is the only body line. If the description
            // is blank, the receipt holds just the header and the MERCHANT COPY title.
            if (responseData == null)
            {
                if (!string.IsNullOrWhiteSpace(description))
                {
                    result.Add(new XElement("left", description ?? string.Empty));
                    return;
                }
            }
            else
            {
                // The detailed message comes first, upper-cased in the large f2 font, above the
                // description.
                if (responseData.GeneralResponse != null)
                {
                    string response = responseData.GeneralResponse.DetailedMessage?.ToUpper() ?? string.Empty;
                    result.Add(new XElement("left",
                    new XElement("f2", response)));   
                }
                
                if (!string.IsNullOrWhiteSpace(description))
                {
                    result.Add(new XElement("left", description));
                }

                // The raw Message and StatusCode are printed as a pair after an np separator. The
                // same Message is repeated upper-cased at the end of the block.
                if (responseData.GeneralResponse != null)
                {
                    var respMessage = responseData.GeneralResponse.Message ?? string.Empty;
                    var respCode = responseData.GeneralResponse.StatusCode ?? string.Empty;
                    result.Add(new XElement("np"));
                    result.Add(new XElement("pair",
                        new XAttribute("left", $"Resp: {respMessage}"),
                        new XAttribute("right", $"Code: {respCode}")));   
                }
                result.Add(new XElement("np"));
                // The date and time come from the local clock when the receipt is built. "d" is
                // the current culture's short date, and "hh:mm tt" is 12-hour time with AM/PM.
                result.Add(new XElement("pair",
                    new XAttribute("left", DateTime.Now.ToString("d")),
                    new XAttribute("right", DateTime.Now.ToString("hh:mm tt")) 
                ));
                result.Add(new XElement("np"));

                // The card line appears only with card data. The asterisk is added only to
                // non-blank digits, so a missing Last4 leaves the right side empty.
                if (responseData.CardData != null)
                {
                    string cardType = responseData.CardData?.CardType?.ToUpper() ?? string.Empty;
                    string paymentType = responseData.PaymentType?.ToUpper() ?? string.Empty;
                    string last4 = responseData.CardData?.Last4 ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(last4))
                    {
                        last4 = "*" + last4;
                    }
                    result.Add(new XElement("pair",
                        new XAttribute("left", paymentType + " " + cardType),
                        new XAttribute("right", last4)));
                }

                string reference = responseData.ReferenceId ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(reference))
                {
                    result.Add(new XElement("left",
                        "RefID:" + reference));
                }

                // Amounts are printed only when the response has an Amounts object, and
                // AddAmountsData applies its own rule of printing positive values only.
                if (responseData.Amounts != null)
                {
                    AddAmountsData(result, responseData.Amounts.TipAmount, responseData.Amounts.FeeAmount, responseData.Amounts.Amount);   
                }
                
                // Each label is prefixed only when its value is non-blank, but the pair is always
                // added, even when both sides are empty.
                string trans = responseData.TransactionNumber ?? string.Empty;
                string batch = responseData.BatchNumber ?? string.Empty;
                
                if (!string.IsNullOrWhiteSpace(trans))
                {
                    trans = "Trans #" + trans;
                }
                if (!string.IsNullOrWhiteSpace(batch))
                {
                    batch = "Batch #" + batch;
                }
                result.Add(new XElement("pair",
                    new XAttribute("left", trans),
                    new XAttribute("right", batch))
                );

                // The closing centered line repeats the general message upper-cased as the outcome
                // banner.
                if (responseData.GeneralResponse != null)
                {
                    var respMessage = responseData.GeneralResponse.Message?.ToUpper() ?? string.Empty;
                    result.Add(new XElement("center",
                    new XElement("f2", respMessage)));
                }
            }
        }

        /// <summary>
        /// Adds a restaurant data to the specified element.
        /// </summary>
        /// <param name="result">The specified element.</param>
        /// <param name="operationService">The operation service object provided by the iiko API.</param>
        public static void AddRestaurantData(this XElement result, IOperationService operationService)
        {
            // The header is added only when GetHostRestaurant returns a restaurant, with the name
            // in large font and the address framed by two line elements.
            var restaurant = operationService.GetHostRestaurant();
            if (restaurant != null)
            {
                result.Add(new XElement("line"));
                result.Add(new XElement("center",
                    new XElement("f2", restaurant.Name ?? string.Empty)));
                result.Add(new XElement("center",
                    restaurant.Address ?? string.Empty));
                result.Add(new XElement("line"));
            }
        }

        /// <summary>
        /// Adds an area for specifying the tip manually to the specified element.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="additionalData">The payment transaction object returned by the Dejavoo API.</param>
        public static void AddTipAreaForManuallySpecifying(this XElement element, DejavooPayData? additionalData)
        {
            // A missing pay data object counts as zero pre-tip. Zero or less means no tip was
            // taken at the terminal, so blank TIP and TOTAL fields are printed for handwriting.
            var preTips = additionalData?.PreTips ?? 0m;
            if (preTips <= 0)
            {
                element.Add(new XElement("np"));
                element.Add(new XElement("pair",
                    new XAttribute("left", "TIP AMT"),
                    new XAttribute("right", "$_____,___")));   
                element.Add(new XElement("np"));
                element.Add(new XElement("pair",
                    new XAttribute("left", "TOTAL AMT"),
                    new XAttribute("right", "$_____,___")));   
            }
            
            // The signature line is added in every case.
            element.Add(new XElement("np"));
            element.Add(new XElement("center", "________________________"));
            element.Add(new XElement("center", "signature"));

            // The suggestion table also needs pay data, because the amount and fee are read from
            // it.
            if (preTips <= 0 && additionalData != null)
            {
                element.Add(new XElement("np"));

                // For example, with Amount 40.00 and Fee 1.20, the 18% row shows "18%", a tip of
                // "$7.20" and a total of 40.00 × 1.18 + 1.20 = "$48.40".
                decimal[] percents = { 0.15m, 0.18m, 0.20m };
                // Each percent gives five ct cells, one per table column, with empty outer cells
                // in the width-4 margin columns. SelectMany flattens the rows into a single cell
                // sequence.
                var rows = percents.SelectMany(percent =>
                {
                    // The fee is added after the percentage is applied, so the suggested tip is
                    // based on the order amount alone.
                    var total = (additionalData.Amount * (1 + percent)) + additionalData.Fee;
                    
                    return new object[]
                    {
                        new XElement("ct", string.Empty),
                        new XElement("ct", $"{percent * 100:F0}%"),
                        new XElement("ct", $"${(additionalData.Amount * percent):F2}"),
                        new XElement("ct", $"${total:F2}"),
                        new XElement("ct", string.Empty)
                    };
                }).ToArray();
            
                // The cells list a five-cell header followed by the flattened rows. Each row must
                // keep exactly five cells to match the five declared columns, or the cells would
                // shift across rows.
                var table = new XElement("table",
                    new XElement("columns",
                        new XElement("column", new XAttribute("width", 4)),
                        new XElement("column", new XAttribute("align", "center")),
                        new XElement("column", new XAttribute("align", "center")),
                        new XElement("column", new XAttribute("align", "center")),
                        new XElement("column", new XAttribute("width", 4))),
                    new XElement("cells",
                        new XElement("ct", string.Empty),
                        new XElement("ct", "Percent"),
                        new XElement("ct", "Tip"),
                        new XElement("ct", "Total"),
                        new XElement("ct", string.Empty),
                        rows
                        ));
                element.Add(table);
            }
        }
    }
}
