using Clients.Dejavoo.Models;
using RestSharp;

namespace Clients.Dejavoo.Interfaces
{
    /// <summary>
    /// Client of the Dejavoo SPIn cloud REST API.
    /// </summary>
    public interface IPaymentClient
    {
        /// <summary>Makes a sale on the terminal.</summary>
        RestResponse<ResponseData> Sale(DejavooBody body);

        /// <summary>Returns a sale on the terminal.</summary>
        RestResponse<ResponseData> Return(DejavooBody body);

        /// <summary>Changes the tip of a sale.</summary>
        RestResponse<ResponseData> TipAdjust(DejavooBody body);

        /// <summary>Gets the transaction of a reference id.</summary>
        RestResponse<ResponseData> GetStatus(StatusBody body);

        /// <summary>Gets the terminal's transactions by index range.</summary>
        RestResponse<StatusListResponse> GetStatusList(StatusListBody body);

        /// <summary>Closes the terminal's batch.</summary>
        RestResponse<SettleResponse> Settle(SettleBody body);
    }
}
