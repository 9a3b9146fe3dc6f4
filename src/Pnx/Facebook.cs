/*
 * Tracks the visitor's Facebook login and builds share links. The static constructor asks the FB
 * SDK, when present, for the login status and sets IsConnected; when connected, it fetches the
 * profile to fill Config.UserName.
 */
using System;
using jQueryApi;
using Project;

namespace PnxCommon
{
    public static class FbApi
    {
        /// <summary>
        /// Stays false when the SDK is missing, since window.FB &amp;&amp; skips the call.
        /// </summary>
        public static bool IsConnected;

        static FbApi()
        {
            // FB answers at once, so the login and the name are known as the script loads.
            Script.Literal("window.FB && FB.getLoginStatus({0})", new Action<FbResponse>(delegate(FbResponse rs)
            {
                IsConnected = rs.status == "connected";
                if (IsConnected) Script.Literal("FB.api('/me', {0})", new Action<Dictionary>(delegate(Dictionary me) { Config.UserName = (string)me["name"]; }));
            }));
        }

        public static void Login(Action<FbResponse> fn, string scope)
        {
            Script.Literal("FB.login({0}, {{ scope: {1} }})", fn, scope);
        }
    }

    public abstract class FbResponse
    {
        public string status;
    }

    public static class FacebookCommon
    {
        public static jQueryObject FbShareBtn(string fileName, string text)
        {
            // Host, AppPath and folder are joined with single slashes; the whole URL is then
            // encoded as the sharer's u parameter.
            string url = Uri.Join(Uri.Host, Config.AppPath, "db/grid/images", fileName);
            return jQuery.FromHtml("<a class='FbShareBtn' target='_blank'/>")
                .Attribute("href", "https://www.facebook.com/sharer/sharer.php?u=" + url.EncodeUriComponent())
                .Text(text);
        }
    }
}
