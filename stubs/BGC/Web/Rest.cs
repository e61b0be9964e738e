// Replacement for the BGC library's Rest helper, on HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace BGC.Web
{
    public static class Rest
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });
        private static int activePosts;

        /// <summary>POST requests sent and not yet answered.</summary>
        public static int GetNumActivePosts() => activePosts;

        /// <summary>
        /// Sends a POST; callback gets the response on the calling thread's context (the main thread).
        /// timeout is in seconds, 0 for none.
        /// </summary>
        public static async void PostRequest(
            string url,
            IDictionary<string, string> headers,
            string body,
            string contentType,
            Action<WebRequestResponseWithHandler> callback,
            int timeout)
        {
            Interlocked.Increment(ref activePosts);
            WebRequestResponseWithHandler response;
            try
            {
                response = await SendAsync(HttpMethod.Post, url, headers, body, contentType, timeout, CancellationToken.None);
            }
            finally
            {
                Interlocked.Decrement(ref activePosts);
            }
            callback(response);
        }

        /// <summary>Sends a GET; callback gets the response on the calling thread's context.</summary>
        public static async void GetRequest(string url, Action<WebRequestResponseWithHandler> callback, int timeout)
        {
            WebRequestResponseWithHandler response = await SendAsync(HttpMethod.Get, url, null, null, null, timeout, CancellationToken.None);
            callback(response);
        }

        public static async Task<WebRequestResponse> PutRequestAsync(
            string url,
            IDictionary<string, string> headers,
            string body,
            int timeout,
            CancellationToken cancellationToken) =>
            await SendAsync(HttpMethod.Put, url, headers, body, "application/json", timeout, cancellationToken);

        /// <summary>Connection failures come back as ConnectionError, HTTP failures as ProtocolError.</summary>
        private static async Task<WebRequestResponseWithHandler> SendAsync(
            HttpMethod method,
            string url,
            IDictionary<string, string> headers,
            string body,
            string contentType,
            int timeout,
            CancellationToken cancellationToken)
        {
            using HttpRequestMessage request = new HttpRequestMessage(method, url);
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, contentType);
            }

            using CancellationTokenSource timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            if (timeout > 0)
            {
                timeoutSource.CancelAfter(TimeSpan.FromSeconds(timeout));
            }

            HttpResponseMessage response;
            try
            {
                response = await client.SendAsync(request, timeoutSource.Token).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                return new WebRequestResponseWithHandler(UnityWebRequest.Result.ConnectionError, 0, ex.Message, null);
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                return new WebRequestResponseWithHandler(UnityWebRequest.Result.ConnectionError, 0, "Request timeout", null);
            }

            using (response)
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                int code = (int)response.StatusCode;
                return response.IsSuccessStatusCode ?
                    new WebRequestResponseWithHandler(UnityWebRequest.Result.Success, code, null, text) :
                    new WebRequestResponseWithHandler(UnityWebRequest.Result.ProtocolError, code, $"HTTP/1.1 {code} {response.ReasonPhrase}", text);
            }
        }
    }
}
