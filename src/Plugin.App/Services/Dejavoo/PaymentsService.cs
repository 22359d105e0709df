/*
 * Resolves the point-of-sale payment types for card payments, tips and fees, and finds the tip or
 * fee entries that belong to a card payment. A type is looked up by its payment system key, and
 * the id found is cached. Tip and fee types fall back to a search by display name. Tip and fee
 * entries are matched to a card payment when the ReferenceId in their DejavooPayData equals the
 * card payment's. GetDejavooPayments uses these lookups to list the card payments of orders closed
 * within the last day, each with its matched tip total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Processors;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;

namespace Plugin.App.Services.Dejavoo
{
    public class PaymentsService : IPaymentsService
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IAppCache _appCache;

        public PaymentsService(
            ILogger logger,
            IOperationService operationService,
            IAppCache appCache)
        {
            _logger = logger;
            _operationService = operationService;
            _appCache = appCache;
        }
        
        public IPaymentType GetCardType()
        {
            return GetPaymentTypeByKey(CardPaymentProcessor.SystemKey);
        }

        public IPaymentType GetTipsType()
        {
            var type = GetPaymentTypeByKey(TipPaymentProcessor.SystemKey);

            // A null result means no payment type carries the tip system key, so the first type
            // with one of the two fixed names is used, or null if none has either name.
            if (type == null)
            {
                type = _operationService
                    .GetPaymentTypes()
                    .FirstOrDefault(item => item.Name == "Credit Card Tips" || item.Name == "Non-cach adjustment tip");
            }
            
            _logger.Information("[DEBUG][{ActionName}] Id:{Id} Name:{Name}", nameof(GetTipsType), type?.Id, type?.Name);

            return type;
        }

        public IPaymentType GetFeeType()
        {
            var type = GetPaymentTypeByKey(FeePaymentProcessor.SystemKey);

            if (type == null)
            {
                type = _operationService
                    .GetPaymentTypes()
                    .FirstOrDefault(item => item.Name == "CC Processing Fee" || item.Name == "Non-cach adjustment fee");
            }
            
            _logger.Information("[DEBUG][{ActionName}] Id:{Id} Name:{Name}", nameof(GetFeeType), type?.Id, type?.Name);

            return type;
        }
        
        public decimal GetTip(IOrder order, IPaymentItem paymentItem)
        {
            // Zero is returned whenever no entry matches, for example when the card payment has no
            // readable pay data or no tip type exists.
            return GetTipItem(order, paymentItem)?.Sum ?? decimal.Zero;
        }
        
        public decimal GetFee(IOrder order, IPaymentItem paymentItem)
        {
            return GetFeeItem(order, paymentItem)?.Sum ?? decimal.Zero;
        }

        public IPaymentItem GetTipItem(IOrder order, IPaymentItem paymentItem)
        {
            var tipType = GetTipsType();
            
            return GetTipItem(order, paymentItem, tipType);
        }
        
        public IPaymentItem GetFeeItem(IOrder order, IPaymentItem paymentItem)
        {
            var feeType = GetFeeType();
            
            // The fee lookup reuses the private tip-matching helper with the fee type, so fee
            // entries are paired with a card payment by the same ReferenceId rule.
            return GetTipItem(order, paymentItem, feeType);
        }

        public IEnumerable<IPaymentItem> GetCardPayments(IOrder order)
        {
            var paymentType = GetCardType();

            // Without a card type the comparison is against null, so no payment matches and the
            // sequence is empty.
            return order.Payments.Where(item => item.Type.Id == paymentType?.Id);
        }
        
        public DejavooPayData GetPayData(IPaymentItem paymentItem)
        {
            return GetAdditionalData<DejavooPayData>(paymentItem);
        }

        public IEnumerable<DejavooPayment> GetDejavooPayments()
        {
            var cardType = GetCardType();

            // Both the card type and the tip type are required, and the result is empty if either
            // is missing.
            if (cardType == null)
            {
                return Enumerable.Empty<DejavooPayment>();
            }
            
            var tipsType = GetTipsType();
            
            if (tipsType == null)
            {
                return Enumerable.Empty<DejavooPayment>();
            }
            
            // Only orders closed less than 24 hours ago are kept. An order closed at 10:00
            // yesterday stays in the list until 10:00 today. The filters run lazily, so
            // DateTime.Now is read when the result is enumerated.
            var dejavooPayments = _operationService
                .GetOrders(false, false)
                .Where(item=>item.CloseTime.HasValue)
                .Where(item=>item.CloseTime.Value.AddDays(1) > DateTime.Now)
                .SelectMany(order =>
                {
                    return order.Payments
                        .Where(item => item.Type.Id == cardType.Id)
                        .Select(item =>
                        {
                            var payData = GetPayData(item);

                            var sum = 0m;
                            
                            // A card payment without pay data gets a tip of zero. Otherwise the
                            // tip is the sum of every tip-type donation whose pay data has the
                            // same ReferenceId.
                            if (payData != null)
                            {
                                sum = order.Donations
                                    .Where(tips => tips.Type.Id == tipsType.Id)
                                    .Where(tips => payData.ReferenceId == GetPayData(tips)?.ReferenceId)
                                    .Sum(tips => tips.Sum);
                            }
                            
                            _logger.Information("[DEBUG][{ActionName}] Tips sum:{TipSum}", nameof(GetDejavooPayments), sum);
                            _logger.Information("[DEBUG][{ActionName}] Pay data:{PayData}", nameof(GetDejavooPayments), payData.ToJson(Formatting.Indented));
                            _logger.Information("[DEBUG][{ActionName}] Donations:{Donations}", nameof(GetDejavooPayments), order.Donations.ToJson(Formatting.Indented));
                            
                            return new DejavooPayment
                            {
                                Amount = item.Sum,
                                CardLast4 = payData?.Last4,
                                OrderId = order.Id,
                                OrderNumber = order.Number,
                                PaymentId = item.Id,
                                Tip = sum
                            };
                        });
                });

            return dejavooPayments;
        }
        
        /// <summary>
        /// Any exception thrown while reading the additional data is logged and becomes null, so
        /// callers treat unreadable data the same as missing data.
        /// </summary>
        private T GetAdditionalData<T>(IPaymentItem paymentItem) where T : class
        {
            try
            {
                return paymentItem.GetAdditionalData<T>();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                
                return default(T);
            }
        }
        
        private IPaymentType GetPaymentTypeByKey(string key)
        {
            var paymentTypeId = GetIdForKey(key);
            
            if (paymentTypeId == null)
            {
                return null;
            }

            return _operationService.GetPaymentTypeById(paymentTypeId.Value);
        }
        
        /// <summary>
        /// One cache entry is kept per system key. A found id stays cached on a 24-hour sliding
        /// expiry. A miss is cached as null for only 15 seconds, so a payment type created later is
        /// picked up soon.
        /// </summary>
        private Guid? GetIdForKey(string key)
        {
            return _appCache.GetOrAdd<Guid?>($"Type id for {key}", entry =>
            {
                var paymentType = _operationService.GetPaymentTypes() 
                    .FirstOrDefault(item => _operationService.GetPaymentSystemKey(item) == key);
                
                if (paymentType != null)
                {
                    entry.SlidingExpiration = TimeSpan.FromHours(24);
                    _logger.Information("The payment type id was found for the {Key} key.", key);
                    
                    return paymentType.Id;
                }
                else
                {
                    entry.SlidingExpiration = TimeSpan.FromSeconds(15);
                    _logger.Warning("Payment type id was not found for {Key}. " +
                                    "Perhaps it was not created or was created incorrectly. " +
                                    "It is also possible that it is disabled for the point of sale in IikoOffice.",
                        key);
                }

                // The null is cached as well, so repeated lookups inside the 15-second window skip
                // the payment type scan.
                return null;
            });
        }
        
        private IPaymentItem GetTipItem(IOrder order, IPaymentItem paymentItem, IPaymentType tipType)
        {
            var payData = GetPayData(paymentItem);
            
            if (payData == null)
            {
                return null;
            }
            
            // A null payment type matches no donation, so the result is null. The first donation
            // whose ReferenceId matches is returned, and any later duplicates are ignored.
            return order.Donations
                .Where(x => x.Type.Id == tipType?.Id)
                .FirstOrDefault(item =>
                {
                    var tipPayData = GetPayData(item);
                    
                    // A donation without pay data yields a null ReferenceId and matches only when
                    // the card payment's own ReferenceId is also null.
                    return tipPayData?.ReferenceId == payData.ReferenceId;
                });
        }
    }
}
