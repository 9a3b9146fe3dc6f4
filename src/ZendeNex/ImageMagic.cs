/*
 * Turns image sources into data URLs and stores data URLs on the server. GetDataUrlAw returns a
 * data: source as it is; otherwise it has file.getimg.php fetch and encode the image, accepting a
 * reply only when it succeeds, carries an image data URL and has a size over 200. DropImgDataizeAw
 * prefers a drop's files, read through DropFileManager, over its url, which goes through
 * GetDataUrlAw. UploadDataImgAw splits a target path into folder and file name and stores the data
 * URL's payload there.
 */
using jQueryApi;
using System;
using PnxCommon;
using PnxRetro;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace ZendeNex
{
    public static class ImageMagic
    {
        // 'Hyper' support
        // http://www.tutorialspoint.com/html5/html5_drag_file_from_file_explorer.htm
        // http://www.responseweb.co.uk/blog/Using-HTML-5-to-drag-and-drop-image-files-to-the-Web-browser/
        [AlternateSignature]
        extern static public void GetDataUrlAw(Await awp, string src);
        public static void GetDataUrlAw(Await awp, string src, string type) {
            var inSrc = src;
            type = type ?? "image/jpeg";
            if (src.StartsWith("data:")) {
                awp.Result = src;
                awp.Done();
            } else {
                // Relative sources are joined to Uri.Host so the server gets a full address; inSrc
                // keeps the original for the Await's "src" entry.
                if (!Uri.IsHttp(src)) src = Uri.Join(Uri.Host, src);
                var ao = new jQueryAjaxOptions();

                var options = new Dictionary("url", src, "type", type, "password", BrowserUser.Password);
                ao.Url = Uri.Join(Project.Config.AppPath, "file.getimg.php");
                // The options travel as one JSON string in the Data field of a POST.
                ao.Data = new Dictionary("Data", Script.Literal("JSON.stringify({0})", options));
                ao.Type = "POST";
                ao.Success = delegate(object data, string textStatus, jQueryXmlHttpRequest request) {
                    RawDataImage rdata = (RawDataImage)data;
                    // A rejected reply is routed into the Error handler with a pretty-printed copy
                    // of itself, so both failure paths end in ThrowAjax; the image text is first
                    // cut to 30 characters plus "...".
                    if (rdata != null && rdata.result && rdata.image != null && rdata.image.StartsWith("data:image")
                          && rdata.size > 200) {
                        awp.Result = rdata.image;
                        awp["src"] = inSrc;
                        awp["data"] = rdata; // For info on image
                    } else {
                        // keep from overflowing the wide world.
                        if (rdata != null && Type.HasField(rdata, "image")) rdata.image = (rdata.image ?? "").Substr(0, 30) + "...";

                        var errmsg = Rx.PrettyJson(rdata ?? (RawDataImage)(object)new Dictionary());

                        ao.Error.Invoke(request, errmsg, null);
                        return;
                    }
                    awp.Done();
                };
                ao.Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                    awp["src"] = inSrc;
                    awp.ThrowAjax("Ajax Load Error", src, request, textStatus, "ImageMagic.GetDataUrlAw");
                };
                jQuery.Ajax(ao);
            }
        }

        public static void DropImgDataizeAw(Await awp, DropResult dr) {
            Window.SetTimeout(delegate() {
                // Dropped files take priority over dr.url; each data URL read is handed to
                // awp.Done from the per-file callback.
                if (dr.files != null && dr.files.Count > 0)
                    new Await().AddDl(delegate(Await aw) {
                        new DropFileManager().ReadLocalFilesAw(aw, dr.files, delegate(LocalFile localFile, string dataUrl) {
                            awp.Done(dataUrl);
                        });
                    }).Commit(awp);
                else
                    new Await().AddAw(ImageMagic.GetDataUrlAw, dr.url, "image/jpeg").AddDx(delegate(Await aw) {
                        awp.Done(aw.Result);
                    }).Commit(awp);
            }, 51);
        }

        [AlternateSignature]
        extern static public void UploadDataImgAw(Await awp, string toUrl);
        public static void UploadDataImgAw(Await awp, string toUrl, string dataUrl) {
            // Without a data URL the one that the chain brings is stored.
            dataUrl = dataUrl ?? (string)awp.Result;
            // Example: "db/grid/images/a.jpg" splits into folder "db/grid/images" and file
            // "a.jpg", and the text after the data URL's first comma is stored.
            int ix = toUrl.LastIndexOf("/");
            new Await().AddAw(Files.StoreDataAw, toUrl.Substr(0, ix), toUrl.Substr(ix + 1), dataUrl.Split(",")[1], true)
            .HandleDx("Ajax Load Error", Await.RethrowAw)
            .Commit(awp);
        }
    }
    public abstract class RawDataImage
    {
        public string content;
        public string error;
        public string image;
        public bool result;
        public int size;
        public string url;
    }
}
