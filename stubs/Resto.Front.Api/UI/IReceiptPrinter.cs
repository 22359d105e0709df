// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.UI
{
    /// <summary>The printer iikoFront hands to a plug-in's operation (its members are not called by the plug-in).</summary>
    public interface IReceiptPrinter
    {
    }
}
