/*
 * Small helpers: pretty JSON, Error objects that carry the name Await handlers match, and string
 * shortening.
 */
using System;

namespace PnxRetro
{
    public static class Rx
    {
        public static string PrettyJson(object o) { return (string)Script.Literal("JSON.stringify({0}, null, 2)", o); }
    }

    public static class LocalExceptions
    {
        public static Exception NotImplementedException() { return new Exception("Not implemented"); }

        /// <summary>An Error whose name is the one Await handlers match, with a where field.</summary>
        public static Exception Error(string name, string msg, string where)
        {
            Exception ex = new Exception(msg);
            // Treated as a plain object so name and where can be set on the Error.
            Dictionary d = (Dictionary)(object)ex;
            d["name"] = name;
            d["where"] = where;
            return ex;
        }
    }

    public static class RetroStrings
    {
        public static string Shorten(this string s)
        {
            // A 50-character string gives its first 40 characters plus "..."; null, or a string of
            // up to 40 characters, comes back unchanged.
            if (s == null || s.Length <= 40) return s;
            return s.Substr(0, 40) + "...";
        }
    }
}
