using Plugin.Sdk.Extensions;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Extensions
{
    /// <summary>
    /// A class containing extension methods for working with a payment item.
    /// </summary>
    public static class PaymentItemExtensions
    {
        /// <summary>
        /// Returns the object of the <see cref="T"/> type represented for the specified payment item.
        /// </summary>
        /// <param name="paymentItem">The specified payment item.</param>
        /// <typeparam name="T">The <see cref="T"/> generic.</typeparam>
        /// <returns>The object of the <see cref="T"/> type represented for the specified payment item.</returns>
        public static T? GetAdditionalData<T>(this IPaymentItem paymentItem) where T: class
        {
            // Calling this on a null item returns null instead of throwing.
            if (paymentItem == null)
            {
                return null;
            }

            // Each AdditionalData type keeps the JSON in a different place; a null CustomData
            // yields null.
            if (paymentItem.AdditionalData is ExternalPaymentItemAdditionalData externalData)
            {
                return externalData.CustomData?.GetObjectFromJson<T>();
            }
            if (paymentItem.AdditionalData is CardPaymentItemAdditionalData cardData)
            {
                // For card payments the JSON is read from CardNumber.
                return cardData.CardNumber.GetObjectFromJson<T>();
            }
            if (paymentItem.AdditionalData is string data)
            {
                return data?.GetObjectFromJson<T>();
            }
            // Any other AdditionalData type, or none, yields null.
            return null;
        }
    }
}
