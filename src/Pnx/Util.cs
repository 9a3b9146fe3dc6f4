/*
 * Browser helpers for JSON values in web storage and for building URLs. Storage turns each value
 * into JSON on write and parses it back on read. Uri joins paths, adds cache-busting queries,
 * tests for http and splits query strings.
 */
using System;
using System.Collections.Generic;

namespace PnxCommon
{
    /// <summary>JSON values in sessionStorage and localStorage.</summary>
    public static class Storage
    {
        public static object GetSession(string key) { return Get("sessionStorage", key); }
        public static void SetSession(string key, object value) { Set("sessionStorage", key, value); }
        public static void RemoveSession(string key) { Script.Literal("sessionStorage.removeItem({0})", key); }
        public static object GetLocal(string key) { return Get("localStorage", key); }

        /// <summary>Stores the value only when the key is absent; returns the stored one.</summary>
        public static object DefaultLocal(string key, object value)
        {
            // Read back after storing, so the caller gets the value as parsed from JSON.
            if (GetLocal(key) == null) Set("localStorage", key, value);
            return GetLocal(key);
        }

        /// <summary>
        /// A missing key gives getItem null, which JSON.parse turns into null.
        /// </summary>
        private static object Get(string store, string key) { return Script.Literal("JSON.parse(window[{0}].getItem({1}))", store, key); }
        private static void Set(string store, string key, object value) { Script.Literal("window[{0}].setItem({1}, JSON.stringify({2}))", store, key, value); }
    }

    public static class Uri
    {
        public static string Host = (string)Script.Literal("location.protocol + '//' + location.host");
        private static string _pageId = Snsb.NewId;

        /// <summary>Joins the parts with one "/" between them, skipping empty ones.</summary>
        public static string Join(params string[] parts)
        {
            // Reads the call's own arguments, so each string passed counts as one part.
            List<string> a = (List<string>)Script.Literal("arguments");
            string url = "";
            for (int i = 0; i < a.Count; i++)
            {
                if (String.IsNullOrEmpty(a[i])) continue;
                // E.g. Join("/a/", "/b") gives "/a/b", and Join("/", "x") gives "/x", since the
                // trailing slash of "/" is dropped before one is added.
                url = url.Length == 0 ? a[i] : (string)Script.Literal("{0}.replace(/\\/+$/, '') + '/' + {1}.replace(/^\\/+/, '')", url, a[i]);
            }
            return url;
        }

        /// <summary>Appends a cache-busting query made once per page load.</summary>
        public static string Instisize(string url) { return AddQuery(url, _pageId); }

        /// <summary>
        /// A new id each call, so no two URLs match.
        /// </summary>
        public static string Uniqueify(string url) { return AddQuery(url, Snsb.NewId); }

        /// <summary>
        /// E.g. "a?x=1" becomes "a?x=1&amp;_=id".
        /// </summary>
        private static string AddQuery(string url, string id) { return url + (url.IndexOf("?") < 0 ? "?" : "&") + "_=" + id; }

        public static bool IsHttp(string s) { return (bool)Script.Literal("/^https?:/.test({0})", s); }

        public static Dictionary Pairs(string query)
        {
            Dictionary pairs = new Dictionary();
            // A null query gives an empty dictionary.
            List<string> items = (List<string>)(object)(query ?? "").Split("&");
            for (int i = 0; i < items.Count; i++)
            {
                int ix = items[i].IndexOf("=");
                // Items with no = or with = first are dropped, the value keeps any later = signs,
                // and a repeated name keeps its last value.
                if (ix > 0) pairs[items[i].Substr(0, ix).DecodeUriComponent()] = items[i].Substr(ix + 1).DecodeUriComponent();
            }
            return pairs;
        }
    }

    public static class Strings
    {
        public static string NiceDate(Date d) { return d.ToLocaleDateString() + " " + d.ToLocaleTimeString(); }
    }
}
