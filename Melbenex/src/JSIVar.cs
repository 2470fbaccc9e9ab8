/*
 * Keeps a per-instance key-value store whose keys are lowercased on every access, so "Name" and
 * "NAME" address the same entry.
 */
using Melbenex;
using System;
using System.Collections.Generic;

namespace Melbenex
{
    public class JSIVar : JSIModule
    {
        public JSIVar(IWebView webView) : base(webView) { }

        IDictionary<string, dynamic> data = new Dictionary<string, dynamic>();

        /// <summary>
        /// Adds a new entry or overwrites an existing one; a null key throws when it is lowercased.
        /// </summary>
        public void set(string key, dynamic value) {
            key = key.ToLower();
            if (!data.ContainsKey(key)) {
                data.Add(key, value);
                return;
            }

            data[key] = value;
        }

        public void unset(string key) {
            key = key.ToLower();
            if (data.ContainsKey(key))
                data.Remove(key);
        }

        /// <summary>
        /// A missing key and a key stored with null both yield null here; isset tells them apart.
        /// </summary>
        public dynamic get(string key) {
            key = key.ToLower();
            if (!data.ContainsKey(key))
                return null;

            return data[key];
        }

        public bool isset(string key) {
            key = key.ToLower();
            return data.ContainsKey(key);
        }

        public void clearAll() {
            data.Clear();
        }
    }
}
