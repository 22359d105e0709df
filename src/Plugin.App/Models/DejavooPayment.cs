/*
 * Holds one card payment as a ReactiveObject; each [Reactive] property raises ReactiveUI change
 * notifications when assigned, so bound views and observables follow edits without manual event
 * code.
 */
namespace Plugin.App.Models
{
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using System;

    /// <summary>Платеж.</summary>
    public class DejavooPayment : ReactiveObject
    {
        [Reactive]
        public Guid OrderId { get; set; }

        [Reactive]
        public Guid PaymentId { get; set; }

        [Reactive]
        public string CardLast4 { get; set; }

        [Reactive]
        public int OrderNumber { get; set; }

        [Reactive]
        public decimal Amount { get; set; }

        [Reactive]
        public decimal Tip { get; set; }

        [Reactive]
        public bool IsSelect { get; set; }
    }
}
