/*
 * Wraps HTTP access for subclasses: shared cookie-aware connection state, POST, PUT and GET
 * helpers that return an HttpResult, and a file download that reports progress. Every request
 * helper builds an HttpRequestMessage, copies the caller's headers, sends it through a short-lived
 * HttpClient over one shared SocketsHttpHandler, and folds transport or read failures into a
 * result with status 0 and a null body after logging them. Progress and completion callbacks live
 * in two delegate fields that are updated without locks and are raised only by DownloadFileAsync.
 * Dispose and ResetConnection tear down and rebuild the handler and its cookie store, so requests
 * made after Dispose need ResetConnection first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Models
{
    public class WebClientBase : IDisposable
    {
        /// <summary>
        /// Raised with a percentage after each chunk a download writes; changed only through the
        /// lock-free add and remove methods.
        /// </summary>
        private EventHandler<int> progressChanged;
        private EventHandler<string> downloadCompleted;
        /// <summary>
        /// Source of the download currently running, or null between downloads; read by
        /// CancelCurrentDownload.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// One handler shared by every client CreateClient makes, so connection pooling and cookies
        /// carry across requests.
        /// </summary>
        private HttpMessageHandler messageHandler;
        /// <summary>
        /// The same instance the handler uses, so subclasses can read or seed the cookies that
        /// requests send and receive.
        /// </summary>
        protected CookieContainer cookieContainer;

        #region Delegates
        /// <summary>
        /// Appends a callback without a lock: read the field, build the combined delegate, and
        /// store it only if the field still holds what was read; if another thread changed it
        /// meanwhile, CompareExchange returns the newer value and the loop retries with it, so
        /// neither thread's change is lost.
        /// </summary>
        public void AddProgressHandler(EventHandler<int> callback)
        {
            EventHandler<int> handler = progressChanged;
            EventHandler<int> handler2;
            do
            {
                handler2 = handler;
                EventHandler<int> value = (EventHandler<int>)Delegate.Combine(handler2, callback);
                handler = Interlocked.CompareExchange( ref progressChanged, value, handler2);
            }
            while (handler != handler2);
        }
        /// <summary>
        /// Same compare-and-swap loop with Delegate.Remove; removing a callback that was never
        /// added leaves the list unchanged, and removing the last one sets the field to null so the
        /// invoke sites skip it.
        /// </summary>
        public void RemoveProgressHandler(EventHandler<int> callback)
        {
            EventHandler<int> handler = progressChanged;
            EventHandler<int> handler2;
            do
            {
                handler2 = handler;
                EventHandler<int> value = (EventHandler<int>)Delegate.Remove(handler2, callback);
                handler = Interlocked.CompareExchange( ref progressChanged, value, handler2);
            }
            while (handler != handler2);
        }
        /// <summary>
        /// Same lock-free pattern as AddProgressHandler, applied to the completion callbacks that
        /// receive the saved file's path.
        /// </summary>
        public void AddDownloadCompletedHandler(EventHandler<string> callback)
        {
            EventHandler<string> handler = downloadCompleted;
            EventHandler<string> handler2;
            do
            {
                handler2 = handler;
                EventHandler<string> value = (EventHandler<string>)Delegate.Combine(handler2, callback);
                handler = Interlocked.CompareExchange( ref downloadCompleted, value, handler2);
            }
            while (handler != handler2);
        }
        /// <summary>
        /// Mirror of RemoveProgressHandler for completion callbacks.
        /// </summary>
        public void RemoveDownloadCompletedHandler(EventHandler<string> callback)
        {
            EventHandler<string> handler = downloadCompleted;
            EventHandler<string> handler2;
            do
            {
                handler2 = handler;
                EventHandler<string> value = (EventHandler<string>)Delegate.Remove(handler2, callback);
                handler = Interlocked.CompareExchange( ref downloadCompleted, value, handler2);
            }
            while (handler != handler2);
        }
        #endregion Delegates
        /// <summary>
        /// Protected, so instances exist only through subclasses.
        /// </summary>
        protected WebClientBase(bool ignoreCertificateErrors)
        {
            Initialize(ignoreCertificateErrors);
        }
        private void Initialize(bool ignoreCertificateErrors)
        {

            // Makes the legacy code-page encodings available through Encoding.GetEncoding.
            Encoding.RegisterProvider( CodePagesEncodingProvider.Instance );
            // A new container on every call, so ResetConnection starts with no cookies.
            cookieContainer = new ();
            messageHandler = new SocketsHttpHandler()
            {
                UseCookies = true,
                PooledConnectionLifetime = TimeSpan.FromMinutes(1),
                CookieContainer = cookieContainer,
            };
        }
        /// <summary>
        /// Also clears the download source, so a later CancelCurrentDownload finds null; the
        /// handler is disposed but not replaced, so CreateClient hands out clients over a disposed
        /// handler until Initialize runs again.
        /// </summary>
        public void Dispose()
        {
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
            messageHandler?.Dispose();
            cookieContainer = null;
        }
        private HttpClient CreateClient()
        {
            // Passing false keeps the shared handler, its pool and its cookies alive when each
            // per-request client is disposed; with an infinite timeout a request ends only by
            // completing, failing or through its cancellation token.
            return new (messageHandler, false)
            { 
                Timeout = Timeout.InfiniteTimeSpan,
            };
        }
        /// <summary>
        /// Order matters: Dispose first releases the old handler and download source, then
        /// Initialize builds fresh ones, dropping all cookies.
        /// </summary>
        public void ResetConnection(bool ignoreCertificateErrors)
        {
            Dispose();
            Initialize(ignoreCertificateErrors);
        }
        /// <summary>
        /// PUT with a raw JSON string and no cancellation; content is attached only if contentType
        /// equals JsonContentType.
        /// </summary>
        protected async Task<HttpResult> PutJsonAsync(string url, string json, IDictionary<string, string> headers, string contentType)
        {
            return await SendPutAsync(url, headers, contentType, CancellationToken.None, null, json);
        }
        /// <summary>
        /// Form body posted with no cancellation; with JsonContentType the dictionary is serialized
        /// to JSON instead.
        /// </summary>
        protected async Task<HttpResult> SendFormAsync(string url, IDictionary<string, string> body, IDictionary<string, string> headers, string contentType)
        {
            return await SendPostAsync(url, headers, contentType, CancellationToken.None, body, null);
        }
        protected async Task<HttpResult> SendJsonAsync(string url, string json, IDictionary<string, string> headers, string contentType)
        {
            return await SendPostAsync(url, headers, contentType, CancellationToken.None, null, json);
        }
        protected async Task<HttpResult> SendFormAsync(string url, IDictionary<string, string> body, IDictionary<string, string> headers, string contentType, CancellationToken cancellationToken)
        {
            return await SendPostAsync(url, headers, contentType, cancellationToken, body, null);
        }
        protected async Task<HttpResult> SendJsonAsync(string url, string json, IDictionary<string, string> headers, string contentType, CancellationToken cancellationToken)
        {
            return await SendPostAsync(url, headers, contentType, cancellationToken, null, json);
        }
        /// <summary>
        /// Shared POST path; returns status 0 and a null body on send or read failure, otherwise
        /// the response status and body text for any status code, errors included, so callers must
        /// check Status.
        /// </summary>
        private async Task<HttpResult> SendPostAsync(string url, IDictionary<string, string> headers, string contentType, CancellationToken cancellationToken, IDictionary<string, string> body = null, string json = null)
        {
            HttpRequestMessage httpRequestMessage = new();
            httpRequestMessage.RequestUri = new Uri(url);
            httpRequestMessage.Method = HttpMethod.Post;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> item in headers)
                {
                    // Empty keys and keys equal to either of two excluded names, compared
                    // case-insensitively, are skipped; null values are sent as empty strings.
                    if (!string.IsNullOrEmpty(item.Key) && !string.Equals(item.Key, a.xt.똲뙖(), StringComparison.InvariantCultureIgnoreCase) && !string.Equals(item.Key, a.xt.똲뙆(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        httpRequestMessage.Headers.Add(item.Key, item.Value ?? string.Empty);
                    }
                }
            }
            // A body dictionary wins over json. With a content type matching neither JsonContentType nor FormContentType,
            // or json with a type other than JsonContentType, the request is sent with no content at all.
            // Passing neither body nor json always throws.
            if (body != null)
            {
                // string.Equals here is ordinal and case-sensitive, and contentType must not be
                // null whenever body or json is given.
                if (contentType.Equals(JsonContentType))
                {
                    // Reassigning json means failure logs include the serialized dictionary; for a
                    // form body json stays null, so the logs never show form fields.
                    json = JsonSerializer.Serialize(body, new JsonSerializerOptions { WriteIndented = true });
                    // The media type comes from the same call that initializes JsonContentType.
                    httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, a.xt.똜똪());
                }
                else if (contentType.Equals(FormContentType))
                {
                    httpRequestMessage.Content = new FormUrlEncodedContent(body);
                }
            }
            else if (json != null)
            {
                if (contentType.Equals(JsonContentType))
                {
                    httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, a.xt.똜똪());
                }
            }
            else
            {
                throw new Exception(a.xt.똲뙂());
            }
            HttpResponseMessage httpResponseMessage = null;
            try
            {
                using (var httpClient = CreateClient())
                    httpResponseMessage = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
            }
            catch (Exception)
            {
                // The JSON payload is logged Base64-encoded; with no payload a fixed placeholder
                // is logged instead.
                var content = !string.IsNullOrEmpty(json)? Convert.ToBase64String( Encoding.UTF8.GetBytes(json) ): a.xt.뙰();
                TELREZO.Managers.LoggingManager.WriteErrorToFile(new Exception(a.xt.똲똫() + url + a.xt.똲똡() + content + a.xt.똘()), true);
            }
            if (httpResponseMessage == null)
            {
                // default(HttpStatusCode) is 0, which matches no defined status and marks a
                // transport failure for callers.
                return new () { Status = default, Body = null };
            }
            // A status of 0 counts as a failure only when the URL contains a particular fragment;
            // otherwise the body is still read.
            if (httpResponseMessage.StatusCode == 0 && url.Contains(a.xt.똲뙯(), StringComparison.InvariantCultureIgnoreCase))
            {
                return new() { Status = default, Body = null };
            }
            string s = null;
            try
            {
                // The cancellation token also covers reading the body, so cancelling here lands in
                // the catch below and returns a failure.
                await using Stream stream = await httpResponseMessage.Content.ReadAsStreamAsync(cancellationToken);
                using StreamReader streamReader = new StreamReader(stream);
                s = await streamReader.ReadToEndAsync(cancellationToken);
            }
            catch
            {
                var content = !string.IsNullOrEmpty(json) ? Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) : a.xt.뙰();
                // This log adds the response status code, since a response did arrive before
                // reading failed.
                TELREZO.Managers.LoggingManager.WriteErrorToFile(new Exception(a.xt.똲똃() + url + a.xt.똲똡() + content + a.xt.똲뙈() + a.xt.똲뙎() + httpResponseMessage.StatusCode + a.xt.똲뙈()), true);
                return new() { Status = default, Body = null };
            }
            // For 401 the body is discarded and replaced by the status name, so callers can
            // compare Body against StatusTexts.Unauthorized.
            if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new ()
                {
                    Status = HttpStatusCode.Unauthorized,
                    Body = WebClientBase.StatusTexts.Unauthorized,
                };
            }
            // Example: a 404 with an HTML error page returns Status NotFound and that HTML as
            // Body.
            return new ()
            {
                Status = httpResponseMessage.StatusCode,
                Body = s,
            };
        }
        /// <summary>
        /// Identical to SendPostAsync except for the PUT method; its only caller passes json, never
        /// a body dictionary.
        /// </summary>
        private async Task<HttpResult> SendPutAsync(string url, IDictionary<string, string> headers, string contentType, CancellationToken cancellationToken, IDictionary<string, string> body = null, string json = null)
        {
            HttpRequestMessage httpRequestMessage = new();
            httpRequestMessage.RequestUri = new Uri(url);
            httpRequestMessage.Method = HttpMethod.Put;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> item in headers)
                {
                    if (!string.IsNullOrEmpty(item.Key) && !string.Equals(item.Key, a.xt.똲뙖(), StringComparison.InvariantCultureIgnoreCase) && !string.Equals(item.Key, a.xt.똲뙆(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        httpRequestMessage.Headers.Add(item.Key, item.Value ?? string.Empty);
                    }
                }
            }
            if (body != null)
            {
                if (contentType.Equals(JsonContentType))
                {
                    json = JsonSerializer.Serialize(body, new JsonSerializerOptions { WriteIndented = true });
                    httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, a.xt.똜똪());
                }
                else if (contentType.Equals(FormContentType))
                {
                    httpRequestMessage.Content = new FormUrlEncodedContent(body);
                }
            }
            else if (json != null)
            {
                if (contentType.Equals(JsonContentType))
                {
                    httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, a.xt.똜똪());
                }
            }
            else
            {
                throw new Exception(a.xt.똲뙂());
            }
            HttpResponseMessage httpResponseMessage = null;
            try
            {
                using (var httpClient = CreateClient())
                    httpResponseMessage = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
            }
            catch (Exception)
            {
                var content = !string.IsNullOrEmpty(json) ? Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) : a.xt.뙰();
                TELREZO.Managers.LoggingManager.WriteErrorToFile(new Exception(a.xt.똲똫() + url + a.xt.똲똡() + content + a.xt.똘()), true);
            }
            if (httpResponseMessage == null)
            {
                return new () { Status = default, Body = null };
            }
            if (httpResponseMessage.StatusCode == 0 && url.Contains(a.xt.똲뙯(), StringComparison.InvariantCultureIgnoreCase))
            {
                return new() { Status = default, Body = null };
            }
            string s = null;
            try
            {
                await using Stream stream = await httpResponseMessage.Content.ReadAsStreamAsync(cancellationToken);
                using StreamReader streamReader = new StreamReader(stream);
                s = await streamReader.ReadToEndAsync(cancellationToken);
            }
            catch
            {
                var content = !string.IsNullOrEmpty(json) ? Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) : a.xt.뙰();
                TELREZO.Managers.LoggingManager.WriteErrorToFile(new Exception(a.xt.똲똃() + url + a.xt.똲똡() + content + a.xt.똲뙈() + a.xt.똲뙎() + httpResponseMessage.StatusCode + a.xt.똲뙈()), true);
                return new() { Status = default, Body = null };
            }
            if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new ()
                {
                    Status = HttpStatusCode.Unauthorized,
                    Body = WebClientBase.StatusTexts.Unauthorized,
                };
            }
            return new ()
            {
                Status = httpResponseMessage.StatusCode,
                Body = s,
            };
        }
        /// <summary>
        /// GET with no extra headers and no cancellation.
        /// </summary>
        protected async Task<HttpResult> FetchAsync(string url)
        {
            return await FetchAsync(url, null, CancellationToken.None);
        }
        protected async Task<HttpResult> FetchAsync(string url, Dictionary<string, string> headers)
        {
            return await FetchAsync(url, headers, CancellationToken.None);
        }
        /// <summary>
        /// GET with no content; failure logs carry only the URL because there is no payload.
        /// </summary>
        protected async Task<HttpResult> FetchAsync(string url, Dictionary<string, string> headers, CancellationToken cancellationToken)
        {
            HttpRequestMessage httpRequestMessage = new ();
            httpRequestMessage.RequestUri = new Uri(url);
            httpRequestMessage.Method = HttpMethod.Get;
            if (headers != null)
            {
                foreach (var item in headers)
                {
                    if (!string.IsNullOrEmpty(item.Key) && !string.Equals(item.Key, a.xt.똲뙖(), StringComparison.InvariantCultureIgnoreCase) && !string.Equals(item.Key, a.xt.똲뙆(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        httpRequestMessage.Headers.Add(item.Key, item.Value ?? string.Empty);
                    }
                }
            }
            HttpResponseMessage httpResponseMessage = null;
            try
            {
                using ( var httpClient = CreateClient() )
                    httpResponseMessage = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
            }
            catch (Exception)
            {
                TELREZO.Managers.LoggingManager.WriteErrorToFile(new Exception(a.xt.똲똫() + url + a.xt.똘()), true);
            }
            if (httpResponseMessage == null)
            {
                return new () { Status = default, Body = null };
            }
            // Same status-0 rule as in SendPostAsync.
            if (httpResponseMessage.StatusCode == 0 && url.Contains(a.xt.똲뙯(), StringComparison.InvariantCultureIgnoreCase))
            {
                return new () { Status = default, Body = null };
            }
            string s = null;
            try
            {
                await using Stream stream = await httpResponseMessage.Content.ReadAsStreamAsync(cancellationToken);
                using StreamReader streamReader = new StreamReader(stream);
                s = await streamReader.ReadToEndAsync(cancellationToken);
            }
            catch
            {
                TELREZO.Managers.LoggingManager.WriteErrorToFile(new Exception(a.xt.똲똃() + url + a.xt.똲뙈() + a.xt.똲뙎() + httpResponseMessage.StatusCode + a.xt.똲뙈()), true);
                return new() { Status = default, Body = null };
            }
            if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new ()
                {
                    Status = HttpStatusCode.Unauthorized,
                    Body = WebClientBase.StatusTexts.Unauthorized,
                };
            }
            return new ()
            {
                Status = httpResponseMessage.StatusCode,
                Body = s,
            };
        }
        /// <summary>
        /// Uses its own HttpClient rather than the shared handler, so the cookie container is not
        /// applied; ResponseHeadersRead lets the body stream to disk instead of being buffered in
        /// memory.
        /// </summary>
        public async Task DownloadFileAsync(string url, string fileName, string directory)
        {
            // Each download replaces the shared source; CancelCurrentDownload() cancels whichever download set it last
            // and throws if none is running, because the field is null between downloads. This
            // download keeps its own source, which another download's end leaves alone.
            var source = cancellationTokenSource = new CancellationTokenSource();
            // Example: directory "downloads" and fileName "a.zip" give "downloads" + separator +
            // "a.zip"; a directory already ending in a separator yields a doubled separator.
            string path = directory + Path.DirectorySeparatorChar + fileName;
            using HttpClient httpClient = new ();
            HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, source.Token);
            // An error answer is no file: its body is not saved and no completion is raised.
            httpResponseMessage.EnsureSuccessStatusCode();
            // Without a Content-Length header the length is 0, so nothing is read, no file is
            // created and no completion is raised.
            long contentLength = httpResponseMessage.Content.Headers.ContentLength ?? 0;
            if (contentLength != 0)
            {
                Stream stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                await using FileStream fileStream = new FileInfo(path).Create();
                await using (stream)
                {
                    // Body is copied in chunks of up to 100 KB, each followed by a progress
                    // report.
                    byte[] buffer = new byte[102400];
                    var totalRead = 0L;
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) != 0)
                    {
                        // Checked after each read but before writing, so the chunk read when
                        // cancellation is seen is dropped.
                        if (source.IsCancellationRequested)
                        {
                            break;
                        }
                        totalRead += bytesRead;
                        // Multiplying before dividing keeps integer precision: 250,000 of
                        // 1,000,000 bytes gives 25,000,000 / 1,000,000 = 25.
                        int percent = Convert.ToInt32((totalRead * 100) / contentLength);
                        // Callbacks receive a null sender and run on the download's thread, once
                        // per chunk.
                        progressChanged?.Invoke(null, percent);
                        fileStream.Write(buffer, 0, bytesRead);
                    }
                }
            }
            // The file stream was closed at the end of the block above, so the partial file can be
            // deleted here.
            if (source.IsCancellationRequested)
            {
                File.Delete( path );
            }
            else if (contentLength != 0)
            {
                // Raised only for a download that had a length and was not cancelled.
                downloadCompleted?.Invoke(null, path);
            }
            httpClient.Dispose();
            // Clears the shared field only if it still holds this download's source.
            Interlocked.CompareExchange(ref cancellationTokenSource, null, source);
            source.Dispose();
        }
        /// <summary>
        /// Signals the latest download's source; a running download notices at its next chunk and
        /// deletes its partial file, and one still waiting for headers ends with an
        /// OperationCanceledException from GetAsync.
        /// </summary>
        public void CancelCurrentDownload()
        {
            cancellationTokenSource.Cancel();
        }
        #region Defines
        /// <summary>
        /// Both values are matched ordinally against the contentType argument in the send methods.
        /// </summary>
        protected static string FormContentType = a.xt.똜똑();
        protected static string JsonContentType = a.xt.똜똪();
        #endregion Defines
        /// <summary>
        /// Texts are HttpStatusCode enum names, such as "Unauthorized" and "OK"; Error and
        /// BadRequest hold the same text, and Unreachable comes from a separate value.
        /// </summary>
        protected class StatusTexts
        {
            public StatusTexts()
            {
            }
            public static string Error = HttpStatusCode.BadRequest.ToString();
            public static string Success = HttpStatusCode.OK.ToString();
            public static string BadRequest = HttpStatusCode.BadRequest.ToString();
            public static string Unauthorized = HttpStatusCode.Unauthorized.ToString();
            public static string Unreachable = a.xt.뙇뗺();
        }
    }
}
