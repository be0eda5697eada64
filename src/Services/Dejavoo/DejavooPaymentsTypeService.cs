/*
 * Finds the card, tip and fee payment types and builds the list of the current user's recent card
 * payments with their tips. The card type is found by its payment system key. Its id is cached
 * with LazyCache, while the tip and fee types are matched by name on every call.
 * GetDejavooPayments walks orders closed within the last day where the current user is the cashier
 * or the waiter. For each card payment it sums the tip donations whose stored JSON carries the
 * same reference id. That JSON is read from each payment's additional data by GetPayData.
 */
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Processors;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Serilog;
using LazyCache;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.App.Services.Dejavoo
{
    public class DejavooPaymentsTypeService : IDejavooPaymentsTypeService
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IAppCache _appCache;

        public DejavooPaymentsTypeService(
            ILogger logger,
            IOperationService operationService,
            IAppCache appCache
        )
        {
            _logger = logger;
            _operationService = operationService;
            _appCache = appCache;
        }

        public IPaymentType GetCardType()
        {
            return GetPaymentTypeByKey(DejavooCardPaymentProcessor.SystemKey);
        }
        
        
        public IPaymentType GetTipsType()
        {
            // The tip type is found only by its exact name, and null is returned when no payment
            // type has that name.
            return _operationService.GetPaymentTypes().FirstOrDefault(item => item.Name == "Credit Card Tips");
        }
        
        public IPaymentType GetFeeType()
        {
            // Lookup is by exact name, as with the tip type, and it returns null when nothing
            // matches.
            return _operationService.GetPaymentTypes().FirstOrDefault(item => item.Name == "CC Processing Fee");
        }

        public DejavooPayData GetPayData(IPaymentItem paymentItem)
        {
            return GetPayData<DejavooPayData>(paymentItem);
        }

        public IEnumerable<DejavooPayment> GetDejavooPayments()
        {
            // Without either type no card payments or tips can be identified, so an empty sequence
            // is returned rather than null.
            var cardType = GetCardType();
            if (cardType is null)
                return Enumerable.Empty<DejavooPayment>();

            var tipsType = GetTipsType();
            if (tipsType is null)
                return Enumerable.Empty<DejavooPayment>();

            var user = _operationService.GetCurrentUser();

            // The query is lazy: it runs again, re-reading orders and DateTime.Now, each time the
            // result is enumerated. For example, an order closed 23 hours ago is kept, while one
            // closed 25 hours ago is dropped.
            return _operationService.GetOrders()
                .Where(item => item.CloseTime is not null)
                .Where(item => item.CloseTime!.Value.AddDays(1) > DateTime.Now)
                .Where(item => item.Cashier?.Id == user.Id || item.Waiter?.Id == user.Id)
                .SelectMany(order =>
                {
                    return order.Payments
                        .Where(item => item.Type.Id == cardType.Id)
                        .Select(item =>
                        {
                            var payData = GetPayData(item);
                            // Tips are linked to the card payment by ReferenceId. For example,
                            // tips of 2.00 and 3.00 carrying the payment's reference id give Tip
                            // 5.00, and no match gives 0. A payment without a readable reference
                            // id matches no tips.
                            var tip = order.Donations
                                .Where(tips => tips.Type.Id == tipsType.Id)
                                .Where(tips => payData?.ReferenceId != null && GetPayData(tips)?.ReferenceId == payData.ReferenceId)
                                .Sum(tips => tips.Sum);
                            // CardLast4 is null when the payment's data cannot be read.
                            return new DejavooPayment
                            {
                                Amount = item.Sum,
                                CardLast4 = payData?.Last4,
                                OrderId = order.Id,
                                OrderNumber = order.Number,
                                PaymentId = item.Id,
                                Tip = tip
                            };
                        });
                });
        }

        /// <summary>
        /// Deserializes the JSON held in the CustomData of external additional data, in a card
        /// item's CardNumber, or in a plain string. A parse failure is logged and yields null. A
        /// null item or any other kind of additional data also gives null.
        /// </summary>
        private T? GetPayData<T>(IPaymentItem paymentItem)
            where T : class
        {
            if (paymentItem is null)
                return default;
            
            switch (paymentItem.AdditionalData)
            {
                case ExternalPaymentItemAdditionalData data:
                    try
                    {
                        return data.CustomData?.GetObjectFromJson<T>();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);
                        return default;
                    }
                case CardPaymentItemAdditionalData cardData:
                    try
                    {
                        return cardData.CardNumber.GetObjectFromJson<T>();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);
                        return default;
                    }
                case string dataString:
                    try
                    {
                        return dataString.GetObjectFromJson<T>();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);
                        return default;
                    }
                default:
                    return default;
            }
        }
        
        /// <summary>
        /// Returns null when no payment type carries the key. Otherwise it reads the type again by
        /// the cached id.
        /// </summary>
        private IPaymentType? GetPaymentTypeByKey(string key)
        {
            var typeId = GetIdForKey(key);
            if (typeId is null)
                return default;

            return _operationService.GetPaymentTypeById(typeId.Value);
        }

        private Guid? GetIdForKey(string key)
        {
            // The cache key includes the system key, so each key gets its own entry. A found id
            // stays cached until it goes unused for 24 hours. A miss is cached as null for only 15
            // seconds, so a type created later is picked up soon, and the warning is logged each
            // time the factory reruns.
            return _appCache.GetOrAdd($"Type id for {key}", (entry) =>
            {
                var foundType = _operationService.GetPaymentTypes()
                    .FirstOrDefault(item => _operationService.GetPaymentSystemKey(item) == key);

                if (foundType is not null)
                {
                    entry.SlidingExpiration = TimeSpan.FromHours(24);
                    _logger.Information("The payment type id was found for the {Key} key.", key);
                    return foundType.Id;
                }
            
                entry.SlidingExpiration = TimeSpan.FromSeconds(15);
                _logger.Warning(
                    "Payment type id was not found for {Key}. Perhaps it was not created or was created incorrectly. It is also possible that it is disabled for the point of sale in IikoOffice.",
                    key);
                
                return (Guid?)null;
            });
        }
    }
}
