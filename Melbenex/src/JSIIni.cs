/*
 * Stores key-value settings as one JSON file per key in a folder built on first use. Each public
 * method first calls Init, lowercases the key, then maps it to a file path through KeyPath. Values
 * are serialized with Json.NET on set and parsed back untyped on get.
 */
using System;
using System.IO;
using System.Text;
using Xamarin.Forms.Internals;

namespace Melbenex
{
    public class JSIIni : JSIModule
    {
        string path;

        public JSIIni(IWebView webView) : base(webView) { }

        public void Init()
        {
            // The folder is resolved once and cached in path, so later calls return here without
            // the lookup or the directory check.
            if (path != null) return;
            string appData = webView.JSI.Invoke("Enviorement", "Path_data", null, false);
            // The two parts are joined by plain concatenation, with no separator added between
            // appData and the subfolder.
            path = appData + "Melbenex/JSI.Ini/";
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }

        private string KeyPath(string key)
        {
            string baseFull = Path.GetFullPath(path);
            string full = Path.GetFullPath(path + key);
            // Rejects keys whose full path falls outside the folder or equals it. For example, "a"
            // resolves inside and passes, while "../a" resolves to the parent and throws.
            if (full.Length <= baseFull.Length || !full.StartsWith(baseFull, StringComparison.Ordinal))
                throw new ArgumentException("Invalid ini key \"" + key + "\"", nameof(key));
            return path + key;
        }

        public void set(string key, object value)
        {
            Init();
            key = key.ToLower();
            string file = KeyPath(key);
            // Written aside first, so the value already set survives a failed write
            File.WriteAllText(file + ".tmp", Newtonsoft.Json.JsonConvert.SerializeObject(value), Encoding.UTF8);
            // Move would fail when the target already exists, so an existing file is swapped in
            // with Replace instead, keeping no backup.
            if (File.Exists(file)) File.Replace(file + ".tmp", file, null); else File.Move(file + ".tmp", file);
            if (!File.Exists(file)) throw new InvalidOperationException("Cannot create ini file in \"" + file + "\"");
        }

        public void unset(string key)
        {
            Init();
            key = key.ToLower();
            string file = KeyPath(key);
            if (File.Exists(file)) File.Delete(file);
        }

        public dynamic get(string key)
        {
            Init();
            key = key.ToLower();
            string file = KeyPath(key);
            if (!File.Exists(file)) return null;
            // Returns null both for unparsable content and for a stored JSON null, so callers
            // cannot tell these apart by the result alone.
            try { return Newtonsoft.Json.JsonConvert.DeserializeObject(File.ReadAllText(file)); }
            catch { return null; }
        }

        public bool isset(string key)
        {
            Init();
            key = key.ToLower();
            return File.Exists(KeyPath(key));
        }

        public void clearAll()
        {
            Init();
            DirectoryInfo di = new DirectoryInfo(path);
            // Only top-level files are deleted, including leftover .tmp files, and subfolders are
            // skipped.
            foreach (var file in di.GetFileSystemInfos())
                if ((file.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
                    File.Delete(path + file.Name);
        }
    }
}
