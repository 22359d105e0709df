/*
 * Loads the Dejavoo payments once, when constructed, into a list the view binds to. AdjustCommand
 * sends the tip of each selected payment through ITerminalService.AdjustTipToPayment, after
 * fetching the current order and payment item by their ids. Payments are handled independently: a
 * failure shows an error popup for that payment and the loop moves on to the next one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// View model of the tips adjustment: the Dejavoo payments of the orders closed in the last day.
    /// </summary>
    public class AdjustmentTipsViewModel : ReactiveObject
    {
        private readonly ITerminalService _terminalService;
        private readonly IOperationService _operationService;
        private readonly IViewManager _viewManager;

        public AdjustmentTipsViewModel(IPaymentsService paymentsService, ITerminalService terminalService, IOperationService operationService, IViewManager viewManager)
        {
            _terminalService = terminalService;
            _operationService = operationService;
            _viewManager = viewManager;

            // A snapshot that is never refreshed; a fresh view model is needed to see new
            // payments.
            Payments = new ObservableCollection<DejavooPayment>(paymentsService.GetDejavooPayments());
            AdjustCommand = ReactiveCommand.Create(Adjust);
        }

        public ObservableCollection<DejavooPayment> Payments { get; }

        public ReactiveCommand<Unit, Unit> AdjustCommand { get; }

        private void Adjust()
        {
            foreach (var payment in Payments.Where(item => item.IsSelect))
            {
                try
                {
                    var order = _operationService.GetOrderById(payment.OrderId);
                    // First throws InvalidOperationException when the payment is no longer on the
                    // order, and the catch below turns that into an error popup.
                    var paymentItem = order.Payments.First(item => item.Id == payment.PaymentId);
                    _terminalService.AdjustTipToPayment(order, paymentItem, payment.Tip, _operationService);
                    // Cleared only after success, so a failed payment stays selected for a retry
                    // and pressing Adjust again does not resend the ones already adjusted.
                    payment.IsSelect = false;
                }
                catch (Exception ex)
                {
                    _viewManager.ShowErrorPopup(ex.Message);
                }
            }
        }
    }
}
