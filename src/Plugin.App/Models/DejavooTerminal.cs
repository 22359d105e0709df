/*
 * Describes a payment terminal as a ReactiveObject whose [Reactive] properties notify bound views
 * when they change.
 */
namespace Plugin.App.Models
{
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;

    /// <summary>Терминал.</summary>
    public class DejavooTerminal : ReactiveObject
    {
        /// <summary>Конструктор.</summary>
        public DejavooTerminal()
        {
            // A new terminal starts with merchant number 1 rather than 0.
            MerchantNumber = 1;
        }

        [Reactive]
        public string Tpn { get; set; }

        [Reactive]
        public string AuthKey { get; set; }

        [Reactive]
        public bool IsMain { get; set; }

        [Reactive]
        public int MerchantNumber { get; set; }
    }
}
