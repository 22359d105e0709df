// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Data.Payments
{
    using System;
    using System.Collections.Generic;

    /// <summary>The kind of a payment type.</summary>
    public enum PaymentTypeKind
    {
        /// <summary>Unknown.</summary>
        Unknown = 0,
        /// <summary>Cash.</summary>
        Cash = 1,
        /// <summary>Bank card.</summary>
        Card = 2,
        /// <summary>Credit.</summary>
        Credit = 3,
        /// <summary>Write-off.</summary>
        Writeoff = 4,
        /// <summary>Voucher.</summary>
        Voucher = 5,
        /// <summary>External payment system.</summary>
        External = 6,
    }

    /// <summary>A payment type.</summary>
    public interface IPaymentType
    {
        /// <summary>The type's id.</summary>
        Guid Id { get; }

        /// <summary>The type's name.</summary>
        string Name { get; }

        /// <summary>The type's kind.</summary>
        PaymentTypeKind Kind { get; }
    }

    /// <summary>A payment (or donation) of an order.</summary>
    public interface IPaymentItem
    {
        /// <summary>The item's id.</summary>
        Guid Id { get; }

        /// <summary>The sum.</summary>
        decimal Sum { get; }

        /// <summary>The payment type.</summary>
        IPaymentType Type { get; }

        /// <summary>The additional data kept with the item.</summary>
        object AdditionalData { get; }
    }

    /// <summary>A donation type (tips, fee).</summary>
    public interface IDonationType
    {
        /// <summary>The type's name.</summary>
        string Name { get; }

        /// <summary>The payment types a donation of this type can be paid with.</summary>
        IReadOnlyList<IPaymentType> PaymentTypes { get; }
    }

    /// <summary>Additional data of a payment item.</summary>
    public interface IPaymentItemAdditionalData
    {
    }

    /// <summary>Additional data of an external payment.</summary>
    public class ExternalPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        /// <summary>The payment system's custom data.</summary>
        public string CustomData { get; set; }
    }

    /// <summary>Additional data of a card payment.</summary>
    public class CardPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        /// <summary>The card number.</summary>
        public string CardNumber { get; set; }
    }
}
