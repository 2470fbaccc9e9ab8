/*
 * Builds a multipart form upload from JavaScript-supplied form data and file attachments, sends it
 * by POST or PUT through the client chosen by clientId, and returns the response body as text.
 * With a callback, the method calls itself again with no callback and passes that result to the
 * callback; without one it does the work in an awaited task. Each attachment's bytes come from
 * downloading an http(s) URL or from reading a local file, either whole, as a resized image or as
 * a byte range. When configured, the finished multipart body is gzip-compressed before sending,
 * and the last response is recorded per client.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System;
using Xamarin.Essentials;
using System.IO;
using System.Text;

namespace Melbenex
{
    public partial class JSIHTTP : JSIModule
    {
        /// <summary>
        /// Returns the response text, null on an error status unless ReturnContentOnNavigateError
        /// is set, or null straight away when a callback is given.
        /// </summary>
        private string SendUploadRequest(string verb, string url, dynamic data, dynamic attachments, JavascriptCallback callback, string clientId)
        {
            if (callback != null)
            {
                A.Helper.RunOnSafeThread(() =>
                {
                    // Passing null as the callback makes the nested call take the synchronous
                    // branch, so the callback receives the finished text and the recursion stops
                    // there.
                    callback?.Invoke(SendUploadRequest(verb, url, data, attachments, null, clientId));
                });
                // In callback mode the caller gets null and the result arrives only through the
                // callback.
                return null;
            }
            else
            {
                return A.Helper.RunOnAwaitedTask(async () =>
                {
                    // Typed as HttpContent so that the gzip step below can replace it with a
                    // StreamContent.
                    HttpContent content = new MultipartFormDataContent();
                    if (data != null)
                    {
                        // Data is reduced to either a string dictionary or one string. For example
                        // {"a":"1"} becomes one part named "a" holding "1", while an array or
                        // other object is serialized to JSON and sent as a single unnamed part.
                        if (data.GetType() == typeof(JObject))
                            data = ((JObject)data).ToObject<IDictionary<string, string>>();
                        else if (data.GetType() == typeof(JValue))
                            data = ((JValue)data).Value<string>();
                        else if (!(data is string || data is Dictionary<string, string>))
                            data = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                        // Keys and values are URL-unescaped before each becomes its own named
                        // string part.
                        if (data.GetType() == typeof(Dictionary<string, string>))
                            foreach (var v in (IDictionary<string, string>)data)
                                ((MultipartFormDataContent)content).Add(new StringContent(Uri.UnescapeDataString(v.Value)), Uri.UnescapeDataString(v.Key));
                        else
                            ((MultipartFormDataContent)content).Add(new StringContent((string)data));
                    }
                    if (attachments != null)
                    {
                        foreach (dynamic x in attachments)
                        {
                            try
                            {
                                // Entries with no source are skipped without adding a part.
                                if (x["source"] == null)
                                {
                                    continue;
                                }
                                string source = (string)x["source"];
                                // The 12-character minimum keeps both Substring calls in range;
                                // shorter sources fall through to the local file check.
                                if (source.Length >= 12)
                                {
                                    if (source.ToLower().Substring(0, 7) == "http://" || source.ToLower().Substring(0, 8) == "https://")
                                    {
                                        // The download is waited on synchronously, so a failed
                                        // download surfaces here as an exception and is rewrapped
                                        // by the catch below.
                                        var download = System.Threading.Tasks.Task.Run(async () =>
                                        {
                                            return await DownloadBytesAsync(source, clientId);
                                        });
                                        download.Wait();
                                        var attachment = new ByteArrayContent(download.Result);
                                        if (x["mime"] != null)
                                        {
                                            attachment.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse((string)x["mime"]);
                                        }
                                        attachment.Headers.TryAddWithoutValidation("Content-Transfer-Encoding", "binary");
                                        // An id with a name gives a form field with a file name,
                                        // an id alone gives a named field without one, and neither
                                        // gives an unnamed part.
                                        if (x["id"] != null && x["name"] != null)
                                        {
                                            ((MultipartFormDataContent)content).Add(
                                                attachment,
                                                (string)x["id"],
                                                (string)x["name"]);
                                        }
                                        else if (x["id"] != null)
                                        {
                                            ((MultipartFormDataContent)content).Add(
                                                attachment,
                                                (string)x["id"]);
                                        }
                                        else
                                        {
                                            ((MultipartFormDataContent)content).Add(attachment);
                                        }
                                        // Skips the local-file branch, since the bytes already
                                        // came from the URL.
                                        continue;
                                    }
                                }
                                // A source that is neither an http(s) URL nor an existing file
                                // adds no part and raises no error.
                                if (System.IO.File.Exists(source))
                                {
                                    ByteArrayContent attachment;
                                    // A thumbnail needs both px and quality; if either is missing,
                                    // the raw bytes are sent instead.
                                    if (x["thumb"] != null && x["thumb"]["px"] != null && x["thumb"]["quality"] != null)
                                    {
                                        attachment = new ByteArrayContent(A.Helper.ResizeImageToBytes(source, (int)x["thumb"]["quality"].Value, (int)x["thumb"]["px"].Value, -1));
                                    }
                                    else
                                    {
                                        // With no bytes object, or one that has neither from nor
                                        // length, the whole file is sent.
                                        if (x["bytes"] == null || (x["bytes"]["from"] == null && x["bytes"]["length"] == null))
                                        {
                                            attachment = new ByteArrayContent(System.IO.File.ReadAllBytes(source));
                                        }
                                        else
                                        {
                                            // The file size is cast to int, so all the range
                                            // arithmetic below is in int.
                                            int length = (int)new System.IO.FileInfo(source).Length;
                                            using var stream = System.IO.File.OpenRead(source);
                                            int from = x["bytes"]["from"] != null ? (int)x["bytes"]["from"].Value : 0;
                                            if (from < 0)
                                            {
                                                from = 0;
                                            }
                                            // Example: a 100-byte file with from 10 and length 50
                                            // reads 60 bytes and sends bytes 10 through 59; with
                                            // length 200, 210 exceeds 100, so length becomes 90
                                            // and the part covers bytes 10 through 99.
                                            int bytesLength = x["bytes"]["length"] != null ? (int)x["bytes"]["length"].Value : length - from;
                                            if (from + bytesLength > length)
                                            {
                                                bytesLength = length - from;
                                            }
                                            // The buffer also holds the skipped prefix, because
                                            // reading starts at the file's beginning and the
                                            // offset is applied only when the content is built.
                                            var allbytes = new byte[from + bytesLength];
                                            stream.Read(allbytes, 0, from + bytesLength);
                                            attachment = new ByteArrayContent(allbytes, from, bytesLength);
                                        }
                                    }
                                    if (x["mime"] != null)
                                    {
                                        attachment.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse((string)x["mime"]);
                                    }
                                    attachment.Headers.TryAddWithoutValidation("Content-Transfer-Encoding", "binary");
                                    if (x["id"] != null && x["name"] != null)
                                    {
                                        ((MultipartFormDataContent)content).Add(
                                            attachment,
                                            (string)x["id"],
                                            (string)x["name"]);
                                    }
                                    else if (x["id"] != null)
                                    {
                                        ((MultipartFormDataContent)content).Add(
                                            attachment,
                                            (string)x["id"]);
                                    }
                                    else
                                    {
                                        ((MultipartFormDataContent)content).Add(attachment);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // An attachment that can't be sent fails the whole upload
                                throw new InvalidOperationException("Attachment not sent: " + e.Message, e);
                            }
                        }
                    }
                    // The multipart body is serialized first, so the compressed stream includes
                    // all boundaries and parts.
                    if (configuration("SendBodyCompressedInGZIP", clientId))
                    {
                        var bytes = await content.ReadAsByteArrayAsync();
                        var memoryStream = new MemoryStream();
                        // leaveOpen keeps memoryStream usable after the gzip stream is disposed,
                        // and that disposal flushes the final compressed block.
                        using (var gzipStream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Compress, leaveOpen: true))
                        {
                            gzipStream.Write(bytes, 0, bytes.Length);
                        }
                        // Rewinding lets StreamContent send the data from its start.
                        memoryStream.Position = 0;
                        // The original Content-Type carries the multipart boundary, so it is
                        // copied to the compressed content or the server could not split the
                        // parts.
                        var contentType = content.Headers.ContentType;
                        content = new StreamContent(memoryStream);
                        content.Headers.ContentEncoding.Add("gzip");
                        content.Headers.ContentType = contentType;
                    }
                    HttpResponseMessage response;
                    // Verbs must be lowercase "post" or "put"; any other value throws before a
                    // request is sent.
                    if (verb == "post")
                    {
                        response = await Client(clientId).PostAsync(url, content);
                    }
                    else if (verb == "put")
                    {
                        response = await Client(clientId).PutAsync(url, content);
                    }
                    else
                    {
                        throw new System.ArgumentException("Invalid HTTP verb" + verb);
                    }
                    // The response is stored before its status is checked, so failed responses are
                    // recorded too.
                    SetLastResponse(clientId, response);
                    string responseText = new System.IO.StreamReader(await response.Content.ReadAsStreamAsync()).ReadToEnd();
                    if (!response.IsSuccessStatusCode)
                    {
                        A.Log(LogLevel.ERROR, "JSI.HTTP.upload (" + verb + ")", "HTTP response error status code", clientId, url, response.StatusCode, responseText);
                    }
                    // Error responses are logged above but still return their text when
                    // ReturnContentOnNavigateError is set.
                    return (!response.IsSuccessStatusCode && !configuration("ReturnContentOnNavigateError", clientId)) ? null : responseText;
                });
            }
        }
    }
}
