/*
 * Sends JSON HTTP requests and turns each reply into a typed result. Every public verb funnels
 * into CreateRequestMessage, which builds the message with an optional bearer token and extra
 * headers, then hands it to a callback. Post and Put serialize the input as a JSON body inside
 * that callback, while Get and Delete send none. GetResult sends through one shared client, throws
 * on a non-success status, and converts the body.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SafeNotes.Helpers
{
    public static class AzureHelper
    {
        /// <summary>
        /// One client instance is reused by every request in this class.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        #region Request Messages

        public static async Task<TResponse> PostAsync<TRequest, TResponse>(string url, TRequest input, string token = null, Dictionary<string, string> headers = null) =>
            await CreateRequest<TResponse>(url, HttpMethod.Post, input, token, headers);

        public static async Task<TResponse> PutAsync<TRequest, TResponse>(string url, TRequest input, string token = null, Dictionary<string, string> headers = null) =>
            await CreateRequest<TResponse>(url, HttpMethod.Put, input, token, headers);

        public static async Task<TResponse> GetAsync<TResponse>(string url, string token = null, Dictionary<string, string> headers = null) =>
            await CreateRequest<TResponse>(url, HttpMethod.Get, token, headers);

        public static async Task<TResponse> DeleteAsync<TResponse>(string url, string token = null, Dictionary<string, string> headers = null) =>
            await CreateRequest<TResponse>(url, HttpMethod.Delete, token, headers);

        #endregion

        #region Request Creators

        private static async Task<TResponse> CreateRequest<TResponse>(string url, HttpMethod method, string token, Dictionary<string, string> headers = null) =>
            await CreateRequestMessage(url, method, token, headers, async (msg) => await GetResult<TResponse>(msg));

        private static async Task<TResponse> CreateRequest<TResponse>(string url, HttpMethod method, object input, string token, Dictionary<string, string> headers = null) =>
            await CreateRequestMessage(url, method, token, headers, async (msg) =>
            {
                // A null input sends an empty body, still marked application/json.
                using (var content = new StringContent(input == null ? "" : JsonConvert.SerializeObject(input)))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    msg.Content = content;
                    return await GetResult<TResponse>(msg);
                }
            });

        #endregion

        #region Helpers

        private static async Task<TResponse> CreateRequestMessage<TResponse>(
            string url, HttpMethod method, string token, Dictionary<string, string> headers, Func<HttpRequestMessage, Task<TResponse>> functor)
        {
            using (var msg = new HttpRequestMessage() { RequestUri = new Uri(url), Method = method })
            {
                // The Authorization header is added only when a token is given.
                if (token != null)
                    msg.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        msg.Headers.Add(header.Key, header.Value);
                    }
                }
                return await functor(msg);
            }
        }

        private static async Task<TResponse> GetResult<TResponse>(HttpRequestMessage msg)
        {
            using (var response = await Client.SendAsync(msg))
            {
                using (var content = response.Content)
                {
                    var responseContent = await content.ReadAsStringAsync();
                    // A non-success status throws with the raw response body as the message.
                    if (!response.IsSuccessStatusCode)
                        throw new Exception(responseContent);

                    // Types that implement IConvertible, such as string or int, are converted from
                    // the raw text instead of parsed as JSON: a body "42" with TResponse int gives
                    // 42, and TResponse string returns the body unchanged.
                    if (typeof(IConvertible).IsAssignableFrom(typeof(TResponse)))
                        return (TResponse)Convert.ChangeType(responseContent, typeof(TResponse));

                    return JsonConvert.DeserializeObject<TResponse>(responseContent);
                }
            }
        }

        #endregion
    }
}
