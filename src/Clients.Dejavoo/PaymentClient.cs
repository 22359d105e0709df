/*
 * Posts each SPIn action as a JSON body to "{server}/v2/Payment/{action}" and deserializes the
 * reply into the matching model. The server address is read through a delegate on every request,
 * so a newly saved configuration applies to the next request without rebuilding the client. With
 * RestSharp's defaults, HTTP and transport failures come back inside the returned RestResponse
 * instead of being thrown.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Clients.Dejavoo.Interfaces;
using Clients.Dejavoo.Models;
using RestSharp;
using RestSharp.Serializers.Json;

namespace Clients.Dejavoo
{
    /// <summary>
    /// RestSharp client of the Dejavoo SPIn cloud REST API.
    /// </summary>
    public class PaymentClient : IPaymentClient
    {
        private readonly Func<string> _server;
        private readonly RestClient _client;

        /// <summary>Constructor.</summary>
        /// <param name="server">Gives the SPIn server address when a request is sent.</param>
        public PaymentClient(Func<string> server)
        {
            _server = server;
            // Web defaults give case-insensitive names and numbers readable from strings. A null
            // naming policy keeps the names as declared, so ReferenceId is sent as "ReferenceId"
            // and not "referenceId". Null properties are left out of the body.
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web)
            {
                PropertyNamingPolicy = null,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            };
            _client = new RestClient(new RestClientOptions(), configureSerialization: config => config.UseSystemTextJson(options));
        }

        /// <inheritdoc/>
        public RestResponse<ResponseData> Sale(DejavooBody body) => Post<ResponseData>("Sale", body);

        /// <inheritdoc/>
        public RestResponse<ResponseData> Return(DejavooBody body) => Post<ResponseData>("Return", body);

        /// <inheritdoc/>
        public RestResponse<ResponseData> TipAdjust(DejavooBody body) => Post<ResponseData>("TipAdjust", body);

        /// <inheritdoc/>
        public RestResponse<ResponseData> GetStatus(StatusBody body) => Post<ResponseData>("Status", body);

        /// <inheritdoc/>
        public RestResponse<StatusListResponse> GetStatusList(StatusListBody body) => Post<StatusListResponse>("StatusList", body);

        /// <inheritdoc/>
        public RestResponse<SettleResponse> Settle(SettleBody body) => Post<SettleResponse>("Settle", body);

        private RestResponse<T> Post<T>(string action, object body)
        {
            var request = new RestRequest($"{_server().TrimEnd('/')}/v2/Payment/{action}", Method.Post).AddJsonBody(body);
            return _client.Execute<T>(request);
        }
    }
}
