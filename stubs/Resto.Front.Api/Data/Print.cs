// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Data.Print
{
    using System.Xml.Linq;

    /// <summary>A document to print, in receipt markup.</summary>
    public class Document
    {
        /// <summary>The receipt markup.</summary>
        public XElement Markup { get; set; }
    }

    /// <summary>A reference to a printer.</summary>
    public interface IPrinterRef
    {
    }
}
