/*
 * Exposes POST and PUT calls that pass a lowercase verb and every argument unchanged to the shared
 * SendBodyRequest helper, returning its string result.
 */
using System.Net.Http;

namespace Melbenex
{
    public partial class JSIHTTP : JSIModule
    {
        public string post(string url, dynamic data = null, JavascriptCallback callback = null, string clientId = null)
        {
            return SendBodyRequest("post", url, data, callback, clientId);
        }

        /// <summary>
        /// Unlike post, data has no default here, so callers must supply it explicitly.
        /// </summary>
        public string put(string url, dynamic data, JavascriptCallback callback = null, string clientId = null)
        {
            return SendBodyRequest("put", url, data, callback, clientId);
        }
    }
}
