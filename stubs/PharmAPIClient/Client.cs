// Replacement for PharmAPI's client library, which can't be had here. It holds only the members
// this project calls and sends each request as JSON over HTTP to the base URL it is given.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PharmAPIClient.Dtos;

namespace PharmAPIClient
{
    public class Client
    {
        private static readonly HttpClient httpClient = new HttpClient();
        private readonly string baseUrl;

        public Client(string baseUrl)
        {
            this.baseUrl = baseUrl.TrimEnd('/');
        }

        public Task<Prescription_Response> Prescription_Async(Prescription_Request request, int storeID, string pharmacyLocationKey)
        {
            return PostAsync<Prescription_Response>("Prescription", request, storeID, pharmacyLocationKey);
        }

        public Task<Patient_Response> Patient_Async(Patient_Request request, int storeID, string pharmacyLocationKey)
        {
            return PostAsync<Patient_Response>("Patient", request, storeID, pharmacyLocationKey);
        }

        public async Task<bool> ValidateCredentials(int storeID, string pharmacyLocationKey)
        {
            return await ReadAsync<bool>(await httpClient.GetAsync(GetUrl("ValidateCredentials", storeID, pharmacyLocationKey)));
        }

        private async Task<T> PostAsync<T>(string endpoint, object request, int storeID, string pharmacyLocationKey)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            return await ReadAsync<T>(await httpClient.PostAsync(GetUrl(endpoint, storeID, pharmacyLocationKey), content));
        }

        /// <summary>
        /// A non-success HTTP status throws HttpRequestException; the callers catch and log it.
        /// </summary>
        private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        private string GetUrl(string endpoint, int storeID, string pharmacyLocationKey)
        {
            return $"{baseUrl}/{endpoint}?storeID={storeID}&pharmacyLocationKey={Uri.EscapeDataString(pharmacyLocationKey ?? string.Empty)}";
        }
    }
}
