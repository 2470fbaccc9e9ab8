using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;

namespace Melbenex
{
    public partial class JSIHTTP : JSIModule
    {
        /// <summary>
        /// Sets the cookie in the client's container, for the domain given as Cookie_get takes it.
        /// The value is stored escaped, as Cookie_get reads it; expires is a date or Unix seconds.
        /// </summary>
        public void Cookie_set (string domain, string name, string value, bool secure = false, string path = null, object expires = null, string clientId = null)
        {
            var https = domain.ToLower().StartsWith("https://");
            domain = domain.ToLower().Replace("https://", "").Replace("http://", "");

            if (domain.StartsWith("."))
                domain = domain.Substring(1);

            // EscapeDataString turns a space into %20 and a plus into %2B, and Cookie_get's
            // plus-to-space step and unescape turn them back. A null path becomes the root.
            var cookie = new Cookie(name, Uri.EscapeDataString(value), path ?? "/") { Secure = secure };
            // A DateTime is used as it is. Any other value, such as a long or a numeric string,
            // goes through Convert.ToInt64 as Unix seconds and throws if it cannot be converted.
            if (expires != null)
                cookie.Expires = expires is DateTime date ? date : DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(expires)).UtcDateTime;

            // A secure cookie is always added under https, even when the domain had no scheme.
            Cookies(clientId).Add(new Uri((https || secure ? "https://" : "http://") + domain), cookie);
        }

        public void Cookie_unset (string domain, string name, string clientId = null)
        {
            var secure = domain.ToLower().StartsWith("https://");
            domain = domain.ToLower().Replace("https://", "").Replace("http://", "");

            if (domain != null && domain.StartsWith("."))
                domain = domain.Substring(1);

            name = name.ToLower();
            var cookies = Cookies(clientId).GetCookies(new Uri((secure ? "https://" : "http://") + domain));
            
            if (cookies == null) return;

            // Names compare case-insensitively, and every matching cookie returned for this Uri is
            // flagged Expired rather than removed.
            foreach (Cookie cookie in cookies)
                if (cookie.Name.ToLower() == name)
                    cookie.Expired = true;
        }

        public string Cookie_get (string domain, string name, string clientId = null)
        {
            var secure = domain.ToLower().StartsWith("https://");
            domain = domain.ToLower().Replace("https://", "").Replace("http://", "");

            if (domain != null && domain.StartsWith("."))
                domain = domain.Substring(1);

            name = name.ToLower();
            var cookies = Cookies(clientId).GetCookies(new Uri((secure ? "https://" : "http://") + domain));

            // An empty string comes back when no collection is returned, while null below means no
            // cookie has the name.
            if (cookies == null) return "";

            foreach (Cookie cookie in cookies)
                if (cookie.Name.ToLower() == name)
                    return Uri.UnescapeDataString(cookie.Value.Replace("+", " "));

            return null;
        }

        public List<Cookie> Cookies_get (string domain = null, string clientId = null)
        {
            if (domain != null)
                domain = domain.ToLower().Replace("https://", "").Replace("http://", "");

            if (domain != null && domain.StartsWith("."))
                domain = domain.Substring(1);

            var cookies = new List<Cookie>();
            var cc = Cookies(clientId);

            // CookieContainer has no public enumeration, so its private domain table is read by
            // reflection, and each table's private m_list supplies the CookieCollections.
            foreach (var table in ((Hashtable)cc.GetType().InvokeMember("m_domainTable", BindingFlags.NonPublic |
                                    BindingFlags.GetField | BindingFlags.Instance, null, cc, new object[]{})).Values)
            {
                // Each level catches and drops its own failures, so an unreadable table,
                // collection or cookie is skipped and the rest are still listed.
                try
                {
                    if (table == null) continue;

                    var list = (IDictionary)table.GetType().InvokeMember("m_list", BindingFlags.NonPublic |
                                    BindingFlags.GetField | BindingFlags.Instance, null, table, new object[]{});

                    if (list == null) continue;

                    foreach (CookieCollection item in list.Values)
                        try
                        {
                            foreach (Cookie cookie in item)
                                try
                                {
                                    // The filter is an exact, case-insensitive match on Domain, so
                                    // asking for "example.com" leaves out a cookie stored as
                                    // ".example.com" and any subdomain.
                                    if (domain != null && domain != cookie.Domain.ToLower())
                                        continue;

                                    // The decoded value goes onto a copy, so the stored cookie
                                    // keeps the value sent to servers.
                                    var c = new Cookie(cookie.Name, "", cookie.Path, cookie.Domain) { Secure = cookie.Secure, HttpOnly = cookie.HttpOnly, Expires = cookie.Expires };
                                    c.Value = Uri.UnescapeDataString(cookie.Value.Replace("+", " "));

                                    cookies.Add(c);
                                }
                                catch {}
                        }
                        catch {}
                }
                catch {}
            }

            return cookies;
        }

        public object Cookies_set (List<IDictionary<string, object>> cookies, string clientId = null)
        {
            foreach (IDictionary<string, object> cookie in cookies)
                try
                {
                    // Each field is looked up capitalised first, then in lower case; an entry
                    // lacking a domain or a name is skipped without logging.
                    var domain = cookie.ContainsKey("Domain") ? (string)cookie["Domain"] : cookie.ContainsKey("domain") ? (string)cookie["domain"] : null;
                    var name = cookie.ContainsKey("Name") ? (string)cookie["Name"] : cookie.ContainsKey("name") ? (string)cookie["name"] : null;

                    if (domain == null || name == null)
                        continue;

                    var value = cookie.ContainsKey("Value") ? (string)cookie["Value"] : cookie.ContainsKey("value") ? (string)cookie["value"] : "";
                    // The casts throw when a value has another type, such as a string for Secure,
                    // and the catch logs the entry and moves on to the next one.
                    var secure = cookie.ContainsKey("Secure") ? (bool)cookie["Secure"] : cookie.ContainsKey("secure") ? (bool)cookie["secure"] : false;
                    var path = cookie.ContainsKey("Path") ? (string)cookie["Path"] : cookie.ContainsKey("path") ? (string)cookie["path"] : null;
                    var expires = cookie.ContainsKey("Expires") ? cookie["Expires"] : cookie.ContainsKey("expires") ? cookie["expires"] : null;

                    Cookie_set(domain, name, value, secure, path, expires, clientId);
                }
                catch
                {
                    A.Log(LogLevel.INFO, "JSI.HTTP.Cookies_set", "Inválid cookie data", new object[] {cookie});
                }

            // The result is always null.
            return null;
        }

        public void Cookies_clear (string domain = null, string clientId = null)
        {
            foreach (var cookie in Cookies_get(domain, clientId))
            {
                Cookie_unset("http://" + cookie.Domain + cookie.Path, cookie.Name, clientId);
                Cookie_unset("https://" + cookie.Domain + cookie.Path, cookie.Name, clientId);
            }
        }
    }
}
