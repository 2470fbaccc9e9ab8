using System;
using System.Net;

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

            var cookie = new Cookie(name, Uri.EscapeDataString(value), path ?? "/") { Secure = secure };
            if (expires != null)
                cookie.Expires = expires is DateTime date ? date : DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(expires)).UtcDateTime;

            Cookies(clientId).Add(new Uri((https || secure ? "https://" : "http://") + domain), cookie);
        }
    }
}
