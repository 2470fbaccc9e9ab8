using System.Net.Http;

namespace Melbenex
{
    public partial class JSIHTTP : JSIModule
    {
        public string post(string url, dynamic data = null, JavascriptCallback callback = null, string clientId = null)
        {
            // Returns the identifier SendBodyRequest assigns to the request.
            string tid = SendBodyRequest("post", url, data, callback, clientId);
            return tid;
        }

        /// <summary>
        /// data has no default here, unlike post, so scripts must pass a body argument to put.
        /// </summary>
        public string put(string url, dynamic data, JavascriptCallback callback = null, string clientId = null)
        {
            string tid = SendBodyRequest("put", url, data, callback, clientId);
            return tid;
        }
    }
}
