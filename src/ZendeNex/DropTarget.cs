/*
 * Turns an element into a drop zone and converts each browser drop into a DropResult. Listen wires
 * the native drag events once per element and rebinds a namespaced drop handler, which calls
 * DropObject and then the caller's callback. DropObject reads the pointer position, the element's
 * selector and each dataTransfer flavour it recognises into separate fields, then picks one of
 * them as url. GetUrl pulls an imgurl query parameter out of dropped text when one is present.
 */
using jQueryApi;
using PnxCommon;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace ZendeNex
{
    /// <summary>
    /// Take an element for drop navigation/drops.
    /// </summary>
	[IgnoreNamespace]
    public static class DropTarget
    {
        public static void Listen(jQueryObject el, Action<DropResult> fn) {
            // The hasDragNoop data flag stops the three native listeners from being added again
            // when Listen is called a second time on the same element.
            if (!(bool)el.GetDataValue("hasDragNoop")) {
                Script.Literal("{0}.addEventListener('dragenter', {1}, false)", el[0], new jQueryEventHandler(DragCancelEv));
                Script.Literal("{0}.addEventListener('dragexit', {1}, false)", el[0], new jQueryEventHandler(DragCancelEv));
                Script.Literal("{0}.addEventListener('dragover', {1}, false)", el[0], new jQueryEventHandler(DragCancelEv));
                el.Data("hasDragNoop", true);
            }
            // Unbinding the NsbDrop namespace first means a repeated Listen replaces the earlier
            // callback instead of stacking a second one, while other drop handlers on the element
            // stay bound.
            el.Unbind("drop.NsbDrop").Bind("drop.NsbDrop", delegate(jQueryEvent e) {
                var dr = DropObject(e);
                dr.pageX = e.PageX;
                dr.pageY = e.PageY;
                fn(dr);
            });
        }
        private static void DragCancelEv(jQueryEvent e) {
            Snsb.CancelEvent(e);
        }
        public static DropResult DropObject(jQueryEvent e) {
            // http://www.sitepen.com/blog/2008/07/10/touching-and-gesturing-on-the-iphone/
            // http://www.quirksmode.org/blog/archives/2005/10/_and_the_winner_1.html
            // http://www.w3schools.com/jsref/event_button.asp
            if (Type.GetScriptType(e.PageX) != "number") {
                // Compatibility with Faux Event system
                // #BrowserCompatible(IE7, IE8)
                Script.Literal("{0}.pageX = {0}.originalEvent.pageX || {0}.originalEvent.clientX", e);
                Script.Literal("{0}.pageY = {0}.originalEvent.pageY || {0}.originalEvent.clientY", e);
            }
            Snsb.CancelEvent(e);

            // DropResult only describes the shape, since the result is a plain dictionary, so any
            // field not assigned below stays undefined.
            var r = (DropResult)(object)new Dictionary();
            var target = jQuery.FromElement(e.Target);

            // Don't rely on jQuery e.originalEvent.pageX,  it messes itself up somehow with dataTrasfer.
            //   But we'll copy it the .pageX in the tested Handler.
            r.mouseX = (int)(Type.GetField(e, "pageX") ?? Script.Literal("{0}.originalEvent.pageX", e));
            r.mouseY = (int)(Type.GetField(e, "pageY") ?? Script.Literal("{0}.originalEvent.pageY", e));

            r.target = target;
            // selectTo is the path string built by the selector script that Selectors installs on
            // page ready.
            r.selectTo = target.Plugin<Jlect>().Selector();
            // Each flavour listed in dataTransfer.types fills its own field; an exception drops
            // into the empty catch, leaving later fields unset, and the url choice below still
            // runs.
            try {
                // Dropping image from another browser window
                var types = (List<string>)Script.Literal("{0}.originalEvent.dataTransfer.types", e);
                r.types = types;
                if (types.Contains("url")) {
                    var url = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "url");
                    if (url != null) r.imgurl = GetUrl(url);
                }
                if (types.Contains("text/html")) {
                    var html = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "text/html");
                    r.html = html;
                    // The dropped markup is parsed in a separate blank HTML document rather than
                    // the page; srcurl takes the first img's src, or the top element's own src
                    // when that is empty.
                    var timg = (jQueryObject)Script.Literal("jQuery({0}, document.implementation.createHTMLDocument(''))", html);
                    var url = timg.Find("img").GetAttribute("src");
                    if (string.IsNullOrEmpty(url)) url = timg.GetAttribute("src");
                    r.srcurl = url;
                    int ix = html.IndexOf("imgurl=");
                    if (ix>0) {
                        var slit = html.Substr(ix + 7).Split("&")[0];
                        r.htmlurl  = slit.DecodeUriComponent();
                    }
                }
                if (types.Contains("text/uri-list")) {
                    var url = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "text/uri-list");
                    r.uriurl = GetUrl(url);
                }
                if (types.Contains("text")) {
                    var url = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "text");
                    r.texturl = GetUrl(url);
                }
                if (types.Contains("text/plain")) {
                    var url = (string)Script.Literal("{0}.originalEvent.dataTransfer.getData({1})", e, "text/plain");
                    r.texturl2 = GetUrl(url);
                }
                if (types.Contains("Files")) {
                    r.files = (List<LocalFile>)Script.Literal("{0}.originalEvent.dataTransfer.files", e);
                }
            }
            catch {
                // Dropping image from same page.
                //   This doesn't seem to work at all.  
                // Side-Effect of using File TransferObject with local drops.
            }
            r.url = r.urlPrime = r.imgurl ?? r.htmlurl ?? r.texturl ?? r.texturl2 ?? r.uriurl ?? r.srcurl;
            if (!Script.IsValue(r.url)) r.url = null;
            else if (!(bool)Script.Literal("/^https?:/.test({0})", r.url)) r.url = "http://" + r.url;

            return r;
        }
        public static string[] ImgPossibles = new[] { "url", "imgurl", "uriurl", "srcurl" };
        /// <summary>
        /// For "h/p?imgurl=x.jpg&amp;w=1" the text after the first "?" goes to Uri.Pairs and its
        /// imgurl entry is returned. Without a "?" the whole text is parsed, and without an imgurl
        /// entry the input comes back unchanged.
        /// </summary>
        private static string GetUrl(string txt) {
            string part;
            part = txt.Split("?")[1] ?? txt;
            var pairs = Uri.Pairs(part);
            return (string)pairs["imgurl"] ?? txt;
        }
    }
    /// <summary>
    /// Not a straight up extension of DragEvent because that wouldn't
    ///   save anything b/c it fails when "var e = $.event(rawDragEvent);" is applied.
    /// </summary>
    public abstract class DropResult
    {
        public bool done;
        public List<LocalFile> files;
        public string html;
        public string htmlurl;
        public string imgurl;
        /// <summary>
        /// mouseX and mouseY are read inside DropObject; pageX and pageY are set only by the Listen
        /// handler, so a direct DropObject call leaves them unset.
        /// </summary>
        public int mouseX;
        public int mouseY;
        public int pageX;
        public int pageY;
        public string selectTo;
        public string srcurl;
        public jQueryObject target;
        public string texturl;
        public string texturl2;
        public List<string> types;
        public string uriurl;
        public string url;
        public string urlPrime;
    }
}
