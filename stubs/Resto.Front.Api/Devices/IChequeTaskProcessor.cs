// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Devices
{
    using Resto.Front.Api.Data.Device;
    using Resto.Front.Api.Data.Device.Results;
    using Resto.Front.Api.Data.Device.Tasks;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.UI;

    /// <summary>Takes part in the cash register's commands (cheques, pay-ins, pay-outs, reports).</summary>
    public interface IChequeTaskProcessor
    {
        /// <summary>True when this processor is the main one on the cash register.</summary>
        bool IsPrimary { get; }

        /// <summary>Called before a cheque is printed; returns the documents to add to it.</summary>
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);

        /// <summary>Called after a cheque was printed.</summary>
        void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager);

        /// <summary>Called before a pay-in.</summary>
        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);

        /// <summary>Called after a pay-in.</summary>
        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);

        /// <summary>Called before a pay-out.</summary>
        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);

        /// <summary>Called after a pay-out.</summary>
        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);

        /// <summary>Called before an X report.</summary>
        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);

        /// <summary>Called after an X report.</summary>
        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);

        /// <summary>Called before a Z report.</summary>
        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);

        /// <summary>Called after a Z report.</summary>
        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
    }
}
