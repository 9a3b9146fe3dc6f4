/*
 * Site-wide helpers: console logging, waiting for document ready, ids kept in localStorage,
 * timers, style sheets added once, a loading spinner and a delete button.
 */
using System;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
using Project;

namespace PnxCommon
{
    public static class Inform
    {
        public static void Event(object args, string msg)
        {
            // Only the message is logged, and only when Config.Debug is true.
            if (Config.Debug) Script.Literal("console.log({0})", msg);
        }

        public static void Error(string format, params object[] args)
        {
            Script.Literal("console.error(ss.format.apply(null, arguments))");
        }
    }

    public static class NsbSite
    {
        public static void Ready(Action fn) { jQuery.OnDocumentReady(fn); }
        /// <summary>
        /// Lets a chain wait for document ready; jQuery still runs the callback when the document
        /// is already ready.
        /// </summary>
        public static void ReadyAw(Await aw) { Ready(delegate { aw.Done(); }); }
    }

    public static class BrowserUser
    {
        /// <summary>
        /// Set on the first visit from two new ids joined, then read back on each later visit.
        /// </summary>
        public static string Password = (string)Storage.DefaultLocal("PnxPassword", Snsb.NewId + Snsb.NewId);

        /// <summary>
        /// Here the wait is only for document ready.
        /// </summary>
        public static void WaitSessionLockAw(Await aw) { NsbSite.ReadyAw(aw); }
    }

    public static class Snsb
    {
        /// <summary>The browser user's id, kept in localStorage.</summary>
        public static string MasterId = (string)Storage.DefaultLocal("PnxMasterId", NewId);

        /// <summary>A new unique id each read.</summary>
        public static string NewId
        {
            // Base-36 milliseconds plus up to eight random base-36 characters, so ids made in the
            // same millisecond differ only in the random part.
            get { return (string)Script.Literal("Date.now().toString(36) + Math.random().toString(36).substr(2, 8)"); }
        }

        [AlternateSignature]
        public static extern void Ping(string name);
        public static void Ping(string name, object data) { Inform.Event(data, "Ping " + name); }

        [AlternateSignature]
        public static extern void Defer(Action fn);
        /// <summary>
        /// Defer(fn) passes no delay, which setTimeout takes as zero.
        /// </summary>
        public static void Defer(Action fn, int ms) { Window.SetTimeout(fn, ms); }

        public static void CancelEvent(jQueryEvent e)
        {
            e.PreventDefault();
            e.StopPropagation();
        }
    }

    public static class MyCss
    {
        private static Dictionary _added = new Dictionary();

        public static void AddStyleOnce(string key, string css)
        {
            // A key seen before is skipped, so each style text lands in the head once.
            if (_added[key] != null) return;
            _added[key] = true;
            jQuery.FromHtml("<style/>").Text(css).AppendTo(jQuery.Select("head"));
        }
    }

    public static class Surface
    {
        private static jQueryObject _spinner;

        public static void SpinnerOn()
        {
            // At most one spinner: a second SpinnerOn does nothing until SpinnerOff.
            if (_spinner != null) return;
            _spinner = jQuery.FromHtml("<img class='Spinner' style='position:fixed;top:50%;left:50%;margin:-15px;z-index:10001'/>")
                .Attribute("src", Uri.Join(Config.ImgPath2, "spinner30.gif"))
                .AppendTo(Document.Body);
        }

        public static void SpinnerOff()
        {
            // With no spinner shown this does nothing.
            if (_spinner != null) _spinner.Remove();
            _spinner = null;
        }
    }

    public static class PnxSite
    {
        static PnxSite()
        {
            // Added as the script loads, so later page styles (.GridEditBtn) win.
            MyCss.AddStyleOnce(typeof(PnxSite).FullName, ".DeleteBtn { position: absolute; width: 20px; height: 16px; cursor: pointer; background: #E66; }");
        }

        public static jQueryObject DeleteBtn() { return jQuery.FromHtml("<span class='DeleteBtn'/>"); }
    }

    public static class PnxToolbar
    {
        public static int Height = 0;
    }

    public abstract class PingItems
    {
    }
}
