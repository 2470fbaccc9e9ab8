/*
 * Sends upload and DELETE requests through a per-client HTTP client, reads headers of the last
 * stored response, and edits default request headers and cookies. The optional clientId selects
 * which client and which last response each method uses. delete stores its response via
 * SetLastResponse, so the Response_ methods read that client's latest DELETE.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;


namespace Melbenex
{
	public partial class JSIHTTP : JSIModule
	{
		/// <summary>
		/// Both upload verbs share SendUploadRequest and differ only in the method string.
		/// </summary>
		public string Post_upload(string url, dynamic data = null, dynamic attachments = null, JavascriptCallback callback = null, string clientId = null)
		{
			return SendUploadRequest("post", url, data, attachments, callback, clientId);
		}

		public string Put_upload(string url, dynamic data = null, dynamic attachments = null, JavascriptCallback callback = null, string clientId = null)
		{
			return SendUploadRequest("put", url, data, attachments, callback, clientId);
		}

		public string delete(string url, JavascriptCallback callback = null, string clientId = null)
		{
			// With a callback, null is returned at once and the callback later gets the result of
			// a callback-less re-entry of delete.
			if (callback != null)
			{
				A.Helper.RunOnSafeThread(() => {
					callback?.Invoke(delete(url, null, clientId));
				});
				return null;
			}
			return A.Helper.RunOnAwaitedTask(async () =>
			{
				HttpResponseMessage response = await Client(clientId).DeleteAsync(url);
				SetLastResponse(clientId, response);
				string body = new StreamReader(await response.Content.ReadAsStreamAsync()).ReadToEnd();
				if (!response.IsSuccessStatusCode) A.Log(LogLevel.ERROR, "JSI.HTTP.delete", "HTTP response error status code", clientId, url, response.StatusCode, body);
				// A failure status yields null unless ReturnContentOnNavigateError is on; a 404
				// with it off returns null although the body was read and logged.
				return !response.IsSuccessStatusCode && !configuration("ReturnContentOnNavigateError", clientId) ? null : body;
			});
		}

		public IDictionary<string, string> Response_getHeaders(
			string clientId = null
		)
		{
			var headers = new Dictionary<string, string>();
			var response = LastResponse(clientId);
			if (response == null) return headers;
			foreach (var header in response.Headers)
				headers[header.Key] = header.Value.FirstOrDefault();
			return headers;
		}

		public IEnumerable<string> Response_getHeader(
			string key,
			string clientId = null
		)
		{
			var response = LastResponse(clientId);
			if (response == null) return null;
			// Both sides are lowercased, so matching ignores case.
			key = key.ToLower();
			foreach (var header in response.Headers)
				if (header.Key.ToLower() == key.ToLower())
					return header.Value;
			return null;
		}


		public void Header_set(
			string key,
			string value,
			string clientId = null
		)
		{
			// Removing first makes this replace an existing value instead of adding a second one.
			if (Client(clientId).DefaultRequestHeaders.Contains(key))
				Client(clientId).DefaultRequestHeaders.Remove(key);
			Client(clientId).DefaultRequestHeaders.TryAddWithoutValidation(key, value);
		}

		public void Header_unset(
			string key,
			string clientId = null
		)
		{
			if (Client(clientId).DefaultRequestHeaders.Contains(key))
				Client(clientId).DefaultRequestHeaders.Remove(key);
		}

		public void Headers_set(
			IDictionary<string, string> headers,
			string clientId = null
		)
		{
			foreach (var key in headers)
				Header_set(key.Key, key.Value, clientId);
		}

		public void Headers_unset(
			List<string> headers,
			string clientId = null
		)
		{
			foreach (var key in headers)
				Header_unset(key, clientId);
		}

		public void Headers_clear(
			string clientId = null
		)
		{
			// Keys are copied first so the header collection is not modified while being
			// enumerated.
			var list = new List<string>();
			foreach (var c in Client(clientId).DefaultRequestHeaders)
				list.Add(c.Key);
			foreach (var c in list)
				Client(clientId).DefaultRequestHeaders.Remove(c);
		}

		public void Cookie_setValue(
			string domain,
			string name,
			string value,
			string clientId = null
		)
		{
			// Forwards to Cookie_set with the remaining options fixed to false and null.
			Cookie_set(domain, name, value, false, null, null, clientId);
		}
	};
}
