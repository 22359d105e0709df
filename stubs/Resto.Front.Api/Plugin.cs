// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api
{
    using System;

    /// <summary>The plug-in class that iikoFront creates (public parameterless constructor); disposed when the plug-in stops.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>iikoFront's services for the running plug-in.</summary>
    public static class PluginContext
    {
        /// <summary>Orders, payment types, printers and registrations.</summary>
        public static IOperationService Operations { get; internal set; }

        /// <summary>Integration services (the configs directory).</summary>
        public static IPluginIntegrationService Integration { get; internal set; }
    }

    /// <summary>Data that a payment processor keeps with a payment.</summary>
    public interface IPaymentDataContext
    {
        /// <summary>Returns the payment's custom data.</summary>
        string GetCustomData();

        /// <summary>Sets the payment's custom data.</summary>
        void SetCustomData(string data);
    }
}
