/*
 * Keeps a separate HTTP client per client id, each with its own handler, cookie container, last
 * response and settings table, all created together the first time any accessor sees that id.
 * Every lookup lowercases the id, or uses "DEFAULT" for null, so the helpers here and the request
 * methods in the other partial files reach the same state. Each public request runs synchronously
 * when no callback is given; with a callback, it runs itself again without one on another thread,
 * hands the result to the callback and returns at once. clear drops every entry for an id, and the
 * next use rebuilds it with default settings.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace Melbenex
{
    public partial class JSIHTTP : JSIModule
    {
        protected IDictionary<string, HttpClient> Clients = new Dictionary<string, HttpClient>();
        protected IDictionary<string, HttpClientHandler> Handlers = new Dictionary<string, HttpClientHandler>();
        protected IDictionary<string, CookieContainer> CookieContainers = new Dictionary<string, CookieContainer>();
        protected IDictionary<string, HttpResponseMessage> LastResponses = new Dictionary<string, HttpResponseMessage>();
        /// <summary>
        /// Setting names are stored lowercased, so configure and configuration accept any casing of
        /// a name.
        /// </summary>
        protected IDictionary<string, IDictionary<string, dynamic>> Config = new Dictionary<string, IDictionary<string, dynamic>>();
        public JSIHTTP(IWebView webView) : base(webView)
        {

        }
        /// <summary>
        /// Because a given id is lowercased while null maps to uppercase "DEFAULT", passing
        /// "DEFAULT" or "default" explicitly reaches a different client from passing null.
        /// </summary>
        private HttpClient Client(string id = null)
        {
            id = id != null ? id.ToLower() : "DEFAULT";
            if (!Clients.ContainsKey(id))
            {
                Handlers[id] = new HttpClientHandler();
                CookieContainers[id] = new CookieContainer();
                LastResponses[id] = null;
                // On some platforms (like Windows) you cant get the SSL certificate so for the life of me I couldn't create an excpetion list for servers to enable/disable so for the sake of 
                // security only do this in debug mode and only on Windows platform
                if (A.IsDebug && A.Platform == "Win")
                {
                    Handlers[id].ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) =>
                    {
                        return true;
                    };
                }


                // The handler is assigned its cookie container and decompression after being given
                // to the client; this works because none of the handler's settings are locked
                // until its first request is sent.
                Clients[id] = new HttpClient(Handlers[id]);

                Handlers[id].CookieContainer = CookieContainers[id];
                Handlers[id].AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
                Handlers[id].AllowAutoRedirect = true;


                Config[id] = new Dictionary<string, dynamic>();
                // This default matches the Deflate and GZip decompression set on the handler
                // above.
                Config[id]["AutomaticDecompression".ToLower()] = true;
                Config[id]["ReturnContentOnNavigateError".ToLower()] = false;
                Config[id]["SendBodyCompressedInGZIP".ToLower()] = false;
                // A null content type makes SendBodyRequest fall back to text/plain.
                Config[id]["ContentType".ToLower()] = null;

            }
            return Clients[id];
        }
        private HttpResponseMessage LastResponse(string clientId = null)
        {
            // Calling Client first creates the entries for an unseen id, so the dictionary lookup
            // below cannot throw on a missing key; the other accessors do the same.
            Client(clientId);
            string id = clientId != null ? clientId.ToLower() : "DEFAULT";
            return LastResponses[id];
        }
        private void SetLastResponse(string clientId, HttpResponseMessage response)
        {
            Client(clientId);
            string id = clientId != null ? clientId.ToLower() : "DEFAULT";
            LastResponses[id] = response;
        }
        private HttpClientHandler Handler(string clientId = null)
        {
            Client(clientId);
            string id = clientId != null ? clientId.ToLower() : "DEFAULT";
            return Handlers[id];
        }
        private CookieContainer Cookies(string clientId = null)
        {
            Client(clientId);
            string id = clientId != null ? clientId.ToLower() : "DEFAULT";
            return CookieContainers[id];
        }
        /// <summary>
        /// Unlike get, this does not record the last response, and on a failed status it still
        /// returns the body bytes after logging them.
        /// </summary>
        private async Task<byte[]> DownloadBytesAsync(string url, string clientId = null)
        {
            var response = await Client(clientId).GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                A.Log(LogLevel.ERROR, "JSI.HTTP.downloadBytesAsync", "HTTP response error status code", clientId, url, response.StatusCode, await response.Content.ReadAsStringAsync());
            }

            return await response.Content.ReadAsByteArrayAsync();
        }



        public void configure(string parameter, dynamic value, string clientId = null)
        {
            Client(clientId);
            string id = clientId != null ? clientId.ToLower() : "DEFAULT";
            parameter = parameter.ToLower();
            if (parameter == "automaticdecompression")
            {
                Client(clientId).CancelPendingRequests();
                // A handler can't change once it has sent a request: a new one takes its place, in
                // a client with the same headers
                var headers = Client(clientId).DefaultRequestHeaders;
                // The object initializer reads the callback from the old handler before the new
                // handler is stored in Handlers[id], so the certificate callback carries over; the
                // cookie container is shared, so cookies survive.
                Clients[id] = new HttpClient(Handlers[id] = new HttpClientHandler { CookieContainer = CookieContainers[id], AllowAutoRedirect = true, ServerCertificateCustomValidationCallback = Handlers[id].ServerCertificateCustomValidationCallback });
                foreach (var header in headers)
                    Clients[id].DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
                if (value.GetType() == typeof(bool))
                {
                    Handler(clientId).AutomaticDecompression = !value ? DecompressionMethods.None : DecompressionMethods.Deflate | DecompressionMethods.GZip;
                }
                else
                {
                    // The string match is case-sensitive: "gzip" selects GZip, "deflate" Deflate,
                    // and anything else, such as "GZIP", turns decompression off.
                    Handler(clientId).AutomaticDecompression = (string)value == "gzip" ? DecompressionMethods.GZip : ((string)value == "deflate" ? DecompressionMethods.Deflate : DecompressionMethods.None);
                }
            }
            // For "automaticdecompression" the client has already been rebuilt by the time this
            // check runs; any name not created in Client throws here without being stored.
            if (!Config[id].ContainsKey(parameter))
            {
                throw new ArgumentException("Invalid HTTP Configuration Parameter");
            }
            Config[id][parameter] = value;
        }
        public dynamic configuration(string parameter, string clientId = null)
        {
            Client(clientId);
            string id = clientId != null ? clientId.ToLower() : "DEFAULT";
            parameter = parameter.ToLower();
            if (!Config[id].ContainsKey(parameter))
            {
                throw new ArgumentException("Invalid HTTP Configuration Parameter");
            }
            return Config[id][parameter];
        }
        public void clear(string clientId = null)
        {
            string id = clientId != null ? clientId.ToLower() : "DEFAULT";
            if (Clients.ContainsKey(id))
            {
                // The removals cover every dictionary that Client fills, so no partial entry is
                // left to make Client skip rebuilding this id.
                Handlers[id].Dispose();
                Clients[id].Dispose();
                Clients.Remove(id);
                Handlers.Remove(id);
                LastResponses.Remove(id);
                CookieContainers.Remove(id);
                Config.Remove(id);
            }
        }

        public string get(string url, JavascriptCallback callback = null, string clientId = null)
        {
            if (callback != null)
            {
                // The callback receives the text that the synchronous call returns, which may be
                // null.
                _ = A.Helper.RunOnSafeThread(() => {
                    callback.Invoke(get(url, null, clientId));
                });
                return null;
            }
            return A.Helper.RunOnAwaitedTask(async () =>
            {
                var response = await Client(clientId).GetAsync(url);
                SetLastResponse(clientId, response);
                string content = new StreamReader(await response.Content.ReadAsStreamAsync()).ReadToEnd();
                if (!response.IsSuccessStatusCode)
                {
                    A.Log(LogLevel.ERROR, "JSI.HTTP.get", "HTTP response error status code", clientId, url, response.StatusCode, content);
                }
                // Example: a 404 with body "not found" returns null by default, or "not found"
                // once ReturnContentOnNavigateError is true; the body is logged either way.
                return !response.IsSuccessStatusCode && !configuration("ReturnContentOnNavigateError", clientId) ? null : content;
            });

        }
        public bool download(string url, string destinationFile, JavascriptCallback callback = null, string clientId = null)
        {
            if (callback != null)
            {
                _ = A.Helper.RunOnSafeThread(() =>
                {
                    // The callback receives three values: the success flag, the url and the
                    // destination path.
                    callback.Invoke(download(url, destinationFile, null, clientId), url, destinationFile);
                });
                return false;
            }

            return A.Helper.RunOnAwaitedTask(async () =>
            {
                var response = await Client(clientId).GetAsync(url);
                SetLastResponse(clientId, response);
                if (!response.IsSuccessStatusCode)
                {
                    A.Log(LogLevel.ERROR, "JSI.HTTP.download", "HTTP response error status code", clientId, url, response.StatusCode, new StreamReader(await response.Content.ReadAsStreamAsync()).ReadToEnd());

                }
                // On a failed status the body has already been read for the log, and no file is
                // touched.
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                try
                {
                    if (File.Exists(destinationFile))
                    {
                        File.Delete(destinationFile);
                    }
                    // If the delete left the file in place, the call stops here rather than
                    // overwriting it.
                    if (File.Exists(destinationFile))
                    {
                        return false;
                    }
                    byte[] bytes = await response.Content.ReadAsByteArrayAsync();
                    File.WriteAllBytes(destinationFile, bytes);
                    // The result is whether the file exists after the write; any exception from
                    // the delete, the read or the write yields false instead.
                    return File.Exists(destinationFile);
                }
                catch { return false; }

            });
        }

        /// <summary>
        /// Example: media type "text/plain" with a charset parameter of utf-8 gives "text/plain;
        /// charset=utf-8", each parameter appended after "; " in collection order.
        /// </summary>
        private string MediaTypeToString(System.Net.Http.Headers.MediaTypeHeaderValue media)
        {

            string output = media.MediaType;
            foreach (var parameter in media.Parameters)
            {
                output += "; " + parameter.ToString();
            }
            return output;
        }

    }
}
