/*
 * Shrinks images by drawing them onto a canvas, stores data URLs through Files.StoreDataAw, and
 * classifies image sources. WebSizeImgSrcAw loads a data image into an off-screen img and, once it
 * has loaded, runs TrimImageAw on it within 800x800 on white, removing the img afterwards.
 * TrimImageAw scales the size down, draws after a short timeout and completes the Await with the
 * canvas data URL. IsWorkingImg and ImgShort recognise the WhiteImgSrc and LoadingImgSrc sources.
 */
using jQueryApi;
using PnxCommon;
using PnxRetro;
using System;
using System.Html;
using System.Runtime.CompilerServices;

namespace ZendeNex
{
    public class HyperImg
    {
        public const double JpegQuality = 0.75;
        public const int MaxWidth = 856;
        public const int MaxHeight = 2048;
        public static readonly string WhiteImgSrc = "data:image/jpeg;base64,"
            + "/9j/4AAQSkZJRgABAQAAAQABAAD//gA7Q1JFQVRPUjogZ2QtanBlZyB2MS4wICh1c2luZyBJ"
            + "SkcgSlBFRyB2NjIpLCBxdWFsaXR5ID0gNzUK/9sAQwAIBgYHBgUIBwcHCQkICgwUDQwLCwwZ"
            + "EhMPFB0aHx4dGhwcICQuJyAiLCMcHCg3KSwwMTQ0NB8nOT04MjwuMzQy/9sAQwEJCQkMCwwY"
            + "DQ0YMiEcITIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIy"
            + "MjIy/8AAEQgAAQABAwEiAAIRAQMRAf/EAB8AAAEFAQEBAQEBAAAAAAAAAAABAgMEBQYHCAkK"
            + "C//EALUQAAIBAwMCBAMFBQQEAAABfQECAwAEEQUSITFBBhNRYQcicRQygZGhCCNCscEVUtHw"
            + "JDNicoIJChYXGBkaJSYnKCkqNDU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3"
            + "eHl6g4SFhoeIiYqSk5SVlpeYmZqio6Slpqeoqaqys7S1tre4ubrCw8TFxsfIycrS09TV1tfY"
            + "2drh4uPk5ebn6Onq8fLz9PX29/j5+v/EAB8BAAMBAQEBAQEBAQEAAAAAAAABAgMEBQYHCAkK"
            + "C//EALURAAIBAgQEAwQHBQQEAAECdwABAgMRBAUhMQYSQVEHYXETIjKBCBRCkaGxwQkjM1Lw"
            + "FWJy0QoWJDThJfEXGBkaJicoKSo1Njc4OTpDREVGR0hJSlNUVVZXWFlaY2RlZmdoaWpzdHV2"
            + "d3h5eoKDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW"
            + "19jZ2uLj5OXm5+jp6vLz9PX29/j5+v/aAAwDAQACEQMRAD8A9/ooooA//9k=";
        public static readonly string LoadingImgSrc = Uri.Join(Project.Config.ImgPath2, "spinner30.gif");

        private static readonly bool PnxDebugImg;
        /// <summary>
        /// Runs before HyperImg is first used; appending a hidden img with the spinner source once
        /// the site is ready makes the browser fetch that image early.
        /// </summary>
        static HyperImg() {
            PnxDebugImg = (bool)Storage.GetLocal("@PnxDebugImg");
            NsbSite.Ready(delegate() {
                jQuery.FromHtml("<img style='display:none'/>").Attribute("src", HyperImg.LoadingImgSrc).AppendTo(Document.Body);
                Storage.DefaultLocal("@PnxDebugImg", false);
            });
        }
        public static bool IsDataImg(string src) {
            return src != null && src.StartsWith("data:image");
        }
        public static bool IsWorkingImg(string src) {
            return src == LoadingImgSrc || src == WhiteImgSrc;
        }
        /// <summary>
        /// A null source becomes empty before matching, and the two fixed sources are reported by
        /// name instead of by their full text.
        /// </summary>
        public static string ImgShort(string src) {
            src = src ?? "";
            if (src == LoadingImgSrc) return "LoadingImgSrc";
            else if (src == WhiteImgSrc) return "WhiteImgSrc";
            else return src.Shorten();
        }
        /// <summary>
        /// Alternate signature that lets callers pass only the Await and the image to the full
        /// TrimImageAw below.
        /// </summary>
        [AlternateSignature]
        extern static public void TrimImageAw(Await awp, jQueryObject imgEl);


        /// <summary>
        /// Alternate signatures let callers pass fewer values; every call reaches the five-argument
        /// Debug at the end of the class.
        /// </summary>
        [AlternateSignature]
        extern static public void Debug(string msg);
        [AlternateSignature]
        extern static public void Debug(string msg, object v1);
        [AlternateSignature]
        extern static public void Debug(string msg, object v1, object v2);
        [AlternateSignature]
        extern static public void Debug(string msg, object v1, object v2, object v3);

        public static void UploadDataImgAw(Await awp, string fileName, string dataUrl) {
            Debug("--UploadDataImgAw [{0}]", fileName);
            // The data URL's payload is the text after the first comma:
            // "data:image/png;base64,AAAA" gives "AAAA". It is stored under db/grid/images as
            // fileName, and an Ajax load error is passed on to awp through RethrowAw.
            var bin = dataUrl.Split(",")[1];
            new Await().AddAw(Files.StoreDataAw, "db/grid/images", fileName, bin, true)
            .HandleDx("Ajax Load Error", Await.RethrowAw)
            .AddDx(delegate(Await a) {
                Debug("..UploadDataImgAw [{0}]", fileName);
            }).Commit(awp);
        }

        public static void WebSizeImgSrcAw(Await awp, string src) {
            if (IsDataImg(src)) {
                // Load is bound before src is set, so the handler is in place when loading starts;
                // the off-screen position keeps the img out of view while it is measured.
                var timg = jQuery.FromHtml("<img style='position:absolute;top:-50000px;left:-50000px'/>");
                timg.AppendTo(Document.Body).Load(delegate(jQueryEvent a) {
                    new Await().AddDl(delegate(Await aw) {
                        // A null type means PNG output; the img is removed only after the trim
                        // completes.
                        TrimImageAw(aw, timg, 800, 800, /* type = */ null, "#FFF");
                    }).AddDx(delegate(Await b) {
                        timg.Remove();
                    })
                    .Commit(awp);
                }).Attribute("src", src);
            }
            else {
                // Non-data sources are only reported, and awp still completes without a result.
                Inform.Error("Sizing non data image not supported [{0}]", src);
                awp.Done();
            }
        }

        /// <summary>
        /// Zero sizes fall back to MaxWidth 856 and MaxHeight 2048. Each side is kept within its limit,
        /// keeping aspect ratio: 1712x600 becomes 856x300.
        /// </summary>
        public static void TrimImageAw(Await awp, jQueryObject imgEl, int maxWidth, int maxHeight, string type, string bgColor) {

            maxWidth = maxWidth == default(int) ? MaxWidth : maxWidth;
            maxHeight = maxHeight == default(int) ? MaxHeight : maxHeight;
            type = type ?? "image/png";
            // The off-screen canvas is removed after its data URL has been taken.
            var cv = jQuery.FromHtml("<canvas style='position:absolute;top:-50000px;left:-50000px;'/>").AppendTo(Document.Body);
            var canvas = (NsbCanvas)cv[0];

            int width = imgEl.GetWidth(),
              height = imgEl.GetHeight();
            Debug("--TrimImageAw {1}x{2} [{0}]", ImgShort(imgEl.GetAttribute("src")), width, height);
            // Width is fitted first, then height: 1000x4000 with limits 856x2048 becomes 856x3424,
            // then 512x2048.
            if (width > maxWidth) {
                height = (int)Math.Round(height * maxWidth / width);
                width = maxWidth;
            }
            if (height > maxHeight) {
                width = (int)Math.Round(width * maxHeight / height);
                height = maxHeight;
            }
            // Resize
            canvas.width = width;
            canvas.height = height;
            var ctx = canvas.getContext("2d");
            // Light fuel - to start fire
            Window.SetTimeout(delegate() {
                ctx.fillStyle = bgColor ?? "#FFF";
                // Filling with bgColor first gives transparent parts of the image that colour in
                // the output.
                ctx.fillRect(0, 0, width, height);

                ctx.drawImage(imgEl[0], 0, 0, width, height);
                Debug("..TrimImageAw {0}x{1}", width, height);
                // JPEG output uses JpegQuality and PNG uses 1.0; the data URL becomes the Await's
                // result.
                switch (type) {
                    case "image/jpeg": awp.Done(canvas.toDataURL(type, JpegQuality)); break;
                    case "image/png": awp.Done(canvas.toDataURL(type, 1.0)); break;
                    default: throw LocalExceptions.NotImplementedException();
                }
                cv.Remove();
            }, 10);
        }

        public static void Debug(string msg, object v1, object v2, object v3, object v4) {
        }
    }
    public abstract class NsbCanvas : Element
    {
        public int width;
        public int height;
        public string toDataURL(string type, double quality) { return null; }
        public NsbCtx getContext(string dim) { return null; }
    }
    public abstract class NsbCtx
    {
        [AlternateSignature]
        extern public void drawImage(Element el, int x, int y);
        [AlternateSignature]
        extern public void drawImage(Element el, int x, int y, int w, int h);
        public void drawImage(Element el, int sx, int sy, int sw, int sh, int x, int y, int w, int h) { }
        public string fillStyle;
        public void fillRect(int x, int y, int w, int h) { }
    }
}
