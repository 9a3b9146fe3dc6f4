/*
 * Sends requests to the server's db/ endpoints and hands the replies to an Await. Each public
 * method builds a field object and calls PostAw, which posts it as JSON. PostAw ends the given
 * Await with the reply, or throws an Ajax Load Error into it naming the calling method. The
 * clipboard and list view classes answer their Await at once from local state.
 */
using System;
using System.Serialization;
using jQueryApi;
using Project;

namespace PnxCommon
{
    public static class PnxThings
    {
        public static void RetrieveListAw(Await aw, string fileName, string ownerId, string type, bool sharedOnly)
        {
            PostAw(aw, "db/things.list", new Dictionary("fileName", fileName, "ownerId", ownerId, "type", type, "sharedOnly", sharedOnly), "PnxThings.RetrieveListAw");
        }

        public static void StoreThingAw(Await aw, string fileName, string ownerId, string type, bool shared, object thing)
        {
            PostAw(aw, "db/things.store", new Dictionary("fileName", fileName, "ownerId", ownerId, "type", type, "shared", shared, "thing", thing), "PnxThings.StoreThingAw");
        }

        public static void RemoveThingAw(Await aw, string fileName)
        {
            PostAw(aw, "db/things.remove", new Dictionary("fileName", fileName), "PnxThings.RemoveThingAw");
        }

        /// <summary>POSTs the data as JSON; done with the reply, else throws "Ajax Load Error".</summary>
        internal static void PostAw(Await aw, string path, object data, string where)
        {
            // E.g. AppPath "/app/" and "db/things.list" join to "/app/db/things.list".
            string url = Uri.Join(Config.AppPath, path);
            jQueryAjaxOptions ao = new jQueryAjaxOptions();
            ao.Url = url;
            ao.Type = "POST";
            ao.ContentType = "application/json";
            ao.DataType = "json";
            // The body is a JSON string; with DataType json the reply reaches Success already
            // parsed and becomes the Await's Result.
            ao.Data = Json.Stringify(data);
            ao.Success = delegate(object result, string textStatus, jQueryXmlHttpRequest request)
            {
                aw.Done(result);
            };
            ao.Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error)
            {
                // where names the public method, so the logged error tells which call failed; with
                // no request object the status shows as 0.
                aw.ThrowAjax("Ajax Load Error", url, request, textStatus, where);
            };
            jQuery.Ajax(ao);
        }
    }

    public abstract class PnxThingData
    {
        public double utc_modified;
        public object thing;
    }

    public static class ThingType
    {
        public const string GridData = "GridData";
    }

    public static class Files
    {
        public static void StoreDataAw(Await aw, string folder, string fileName, string data, bool base64)
        {
            PnxThings.PostAw(aw, "db/files.store", new Dictionary("folder", folder, "fileName", fileName, "data", data, "base64", base64), "Files.StoreDataAw");
        }
    }

    public static class PnxClipboard
    {
        /// <summary>
        /// Done with what was stored under PnxClipboard, or null when nothing was.
        /// </summary>
        public static void RetrieveClipboardAw(Await aw) { aw.Done(Storage.GetSession("PnxClipboard")); }
    }

    public class PnxListView
    {
        public int Width;
        public int Height;
        public bool Gear;
        public bool Stars;

        public static void InitAw(Await aw, string name, jQueryObject area, Action<PnxListView> configure)
        {
            PnxListView vw = new PnxListView();
            if (configure != null) configure(vw);
            // Width and Height stay 0 unless configure sets them.
            area.Width(vw.Width + "px").Height(vw.Height + "px");
            aw.Done(vw);
        }
    }
}
