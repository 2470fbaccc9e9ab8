/*
 * Sends a POST or PUT request for a script caller and returns the response body as text, or null.
 * The body is first reduced to a string or a string dictionary. With a callback, the method calls
 * itself without one and hands that result to the callback. Without one, it builds form or text
 * content, may gzip it, sends it and records the response for the client.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

using static Melbenex.A;

namespace Melbenex
{
    public partial class JSIHTTP : JSIModule
    {
        private string SendBodyRequest(string verb, string url, dynamic data,
            JavascriptCallback callback, string clientId)
        {
            if (data != null)
            {
                // A JSON object becomes form fields, a JSON value a plain text body and any other
                // JSON (an array, a number) its JSON text; a missing body is sent as an empty form.
                if (typeof(JObject).Equals(((object)data).GetType()))
                    data = ((JObject)data).ToObject<IDictionary<string, string>>();
                else if (typeof(JValue).Equals(((object) data).GetType()))
                    data = ((JValue) data).Value<string>();
                else if (!(((object) data) is string || ((object) data) is Dictionary<string, string>))
                    data = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            }
            else data = new Dictionary<string, string>();
            if (callback != null)
            {
                A.Helper.RunOnSafeThread(() =>
                {
                    callback?.Invoke(
                        SendBodyRequest(verb, url, data, null, clientId)
                        // - null callback gives sync call
                        );
                });
                // The caller gets null here; the body arrives only through the callback.
                return null;
            }
            return (string) A.Helper.RunOnAwaitedTask(async () =>
            {
                HttpContent content;
                // A string dictionary becomes URL-encoded form fields. Anything else is sent as a
                // string with the configured content type, or text/plain if none is set.
                if (typeof(Dictionary<string, string>).Equals(((object)data).GetType()))
                    content = new FormUrlEncodedContent((IDictionary<string, string>) data);
                else
                    content = new StringContent((string) data, Encoding.UTF8,
                        configuration("contenttype", clientId) ?? "text/plain");
                if (configuration("SendBodyCompressedInGZIP", clientId))
                {
                    var dataInBytes = await content.ReadAsByteArrayAsync();
                    MemoryStream ms = new MemoryStream();
                    // The true argument keeps ms open after the GZip stream is disposed, because
                    // disposing is what flushes the compressed tail.
                    using (GZipStream gzs = new GZipStream(ms, CompressionMode.Compress, true))
                    {
                        gzs.Write(dataInBytes, 0, dataInBytes.Length);
                    }
                    ms.Position = 0;
                    // The media type is taken from the uncompressed content so it can be copied
                    // onto the new stream content.
                    var mt = content.Headers.ContentType;
                    content = new StreamContent(ms);
                    content.Headers.ContentEncoding.Add("gzip");
                    content.Headers.ContentType = mt;
                }
                HttpResponseMessage response;
                // Only lowercase "post" and "put" match; any other verb throws inside the awaited
                // task.
                if (verb == "post")
                    response = await Client(clientId).PostAsync(url, content);
                else if (verb == "put")
                    response = await Client(clientId).PutAsync(url, content);
                else throw new ArgumentException("Invalid HTTP verb" + verb);
                // The response is recorded before its status is checked, so error responses are
                // kept too.
                SetLastResponse(clientId, response);
                var responseContent = new StreamReader(await response.Content.
                    ReadAsStreamAsync()).ReadToEnd();
                if (!response.IsSuccessStatusCode)
                    Log(LogLevel.ERROR, "JSI.HTTP." + verb, "HTTP response error status code",
                        clientId, url, response.StatusCode, responseContent);
                // On an error status the body is returned only when ReturnContentOnNavigateError
                // is set.
                return (configuration("ReturnContentOnNavigateError", clientId) || response.IsSuccessStatusCode) ? 
                    responseContent : null;
            });
        }
    }
}
