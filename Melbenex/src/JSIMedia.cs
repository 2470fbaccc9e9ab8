/*
 * Bridges file and image operations to script callers, converting images to Base64 text and Base64
 * text back to files. Methods given a callback call themselves again without it through
 * A.Helper.RunOnSafeThread and return a placeholder at once.
 */
using System;
using System.IO;

namespace Melbenex
{
    public class JSIMedia : JSIModule
    {
        public JSIMedia(IWebView webView) : base(webView) { }

        public bool save(string fromFile, string storageFolder = null, bool deleteSourceOnEnd = false, string mime = null)
        {
            if (!File.Exists(fromFile)) return false;
            if (deleteSourceOnEnd) { try { File.Delete(fromFile); } catch { return false; } }
            return false;
        }

        public string imageToBase64(string file, int quality = -1, int widthOrMax = -1, int height = -1, JavascriptCallback callback = null)
        {
            // With a callback, null is returned immediately and the encoded string only reaches
            // callback.Invoke.
            if (callback != null) { A.Helper.RunOnSafeThread(() => { callback.Invoke(imageToBase64(file, quality, widthOrMax, height)); }); return null; }
            return A.Helper.ResizeImageToBase64(file, quality, widthOrMax, height);
        }

        public bool base64ToFile(string destinationFile, string data, JavascriptCallback callback = null)
        {
            if (callback != null) { A.Helper.RunOnSafeThread(() => { callback.Invoke(base64ToFile(destinationFile, data)); }); return false; }

            if (File.Exists(destinationFile))
                File.Delete(destinationFile);

            // If the old file could not be removed, this stops before writing.
            if (File.Exists(destinationFile))
                return false;

            if (data.StartsWith("data:"))
            {
                // A data URL such as "data:image/png;base64,XXXX" keeps only the text after the
                // first comma. A missing comma gives -1, and the method returns false.
                int idx = data.IndexOf(",");
                if (idx <= 0) return false;
                data = data.Substring(idx + 1);
            }

            // Text that is not valid Base64 makes Convert.FromBase64String throw rather than
            // return false.
            File.WriteAllBytes(destinationFile, Convert.FromBase64String(data));
            return File.Exists(destinationFile);
        }
    }
}
