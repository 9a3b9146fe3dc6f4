/*
 * Lists the user's saved grids, or the public gallery when sharedOnly is set, as a table, and
 * saves grid records for the editor. Show injects the styles, waits for the session lock and
 * fetches GridData records. It then builds one row per grid, newest first. Hovering a thumbnail
 * opens a single enlarged popup that is positioned beside the cell and kept below the toolbar.
 * Owners also get edit, delete, gallery-share and Facebook buttons. Each button keeps its GridData
 * in jQuery data, and its handler finds that data again through the shared GridData class.
 */
namespace Grid
{
    using jQueryApi;
    using jQueryApi.UI;
    using PnxCommon;
    using Project;
    using ZendeNex;
    using System;
    using System.Collections.Generic;
    using System.Html;
    using System.Runtime.CompilerServices;

    public static class MyGrids
    {
        /// <summary>
        /// Styles for the list table, the hover popup and the button strip, with %ImgPath2% as a
        /// placeholder that Show replaces. The button container stays hidden until its cell is
        /// hovered. Its left offsets place edit at 2px, delete at 27px, the gallery checkbox at
        /// 52px and Facebook at 120px.
        /// </summary>
        private const string Css = @"
#MyGridsTable {
    padding: 0;
    margin: 0;
    border-spacing: 0;
    border-collapse:collapse;
}
#MyGridsTable tr {
    vertical-align: top;
}
#MyGridsTable td, #MyGridsTable th {
    position: relative;
    vertical-align: middle;
    border-bottom: 1px solid rgba(0,0,0,.15);
    padding: 0 16px;
    background: #FFF;
}
#MyGridsTable img {
    width: 150px;
}
#MyGridsTable span {
    white-space: no-wrap;
}

div.PoppedGrid {
    position: absolute;
    top: 0;
    right: 0;
    width: 710px;
    margin: 0;
    padding: 0;
    border: 3px solid rgba(0,0,0,.15);
    background: #FFF;
}
div.PoppedGrid img {
    width: 100%;
}
div.ListBtnContainer {
    position: absolute;
    visibility: hidden;
    top: 5px;
    left: 5px;
    width: 170px;
    height: 18px;
    margin: 0;
    padding: 0;
    background: rgba(255,255,255,.95);
    border: 1px solid rgba(0,0,0,.15);
}
#MyGridsTable td:hover .ListBtnContainer {
    visibility: visible;
}
.GridEditBtn {
    position: absolute;
    top: 1px;
    left: 2px;
    width: 20px !important;
    height: 16px !important;
    margin: 0;
    padding: 0;
    cursor: pointer;
    background: url('%ImgPath2%/quill16.png');
}
.GridDeleteBtn {
    top: 1px;
    left: 27px;
}
.GridShareBtn {
    position: absolute;
    top: 1px;
    left: 52px;
    white-space: no-wrap;
    line-height: 16px;
    vertical-align: top;
    font-size: 14px;
    color: black;
}
div.GridShareBtn input[type=checkbox] {
    position: relative;
    top: 1px;
    margin: 0;
    padding: 0;
    width: 16px;
    height: 16px;
    line-height: 16px;
    vertical-align: top;
}
.GridFbShareBtn {
    position: absolute;
    top: 1px;
    left: 120px;
    margin: 0;
    padding: 0;
    line-height: 16px;
    vertical-align: top;
    font-size: 14px;
}
";
        /// <summary>
        /// Table skeleton; Show fills its tbody with one row per grid.
        /// </summary>
        private const string Html = @"
<table id='MyGridsTable'>
<thead><th>&nbsp;</th><th>title</th><th>player</th><th>last changed</th></thead>
<tbody></tbody>
</table>
";

        private static jQueryObject _hostEl;
        private static jQueryObject _table;
        /// <summary>
        /// The popup currently shown, or null; UpGrid and DownGrid keep at most one of these alive.
        /// </summary>
        private static jQueryObject _poppedGrid;

        /// <summary>
        /// Script# overload that lets callers pass only the host. sharedOnly then arrives
        /// undefined, which the conditionals below treat like false.
        /// </summary>
        [AlternateSignature]
        public extern static void Show(jQueryObject hostEl);
        public static void Show(jQueryObject hostEl, Boolean sharedOnly)
        {
            // The CSS is keyed by the type's full name so that repeated calls inject it only once;
            // the image path is substituted before that.
            MyCss.AddStyleOnce(typeof(MyGrids).FullName, Css.Replace("%ImgPath2%",Config.ImgPath2));

            _hostEl = hostEl;

            new Await()
                .AddAw(BrowserUser.WaitSessionLockAw)
                .AddDl(delegate(Await aw)
                {
                    // In gallery mode the owner argument is null, so the query is not limited to
                    // this user. Otherwise it asks only for grids owned by Snsb.MasterId.
                    PnxThings.RetrieveListAw(
                        aw, 
                        null, 
                        sharedOnly 
                            ? null
                            : Snsb.MasterId, 
                        ThingType.GridData, sharedOnly);
                })
                .AddDx(delegate(Await aw)
                {
                    List<PnxThingData> listTd = (List<PnxThingData>)aw.Result;
                    // A null or empty result shows the create-first-grid link instead of an empty
                    // table.
                    if (listTd != null && listTd.Count > 0)
                    {
                    	jQuery.FromHtml(Html).AppendTo(_hostEl);
                        _table = jQuery.Select("#MyGridsTable", _hostEl);
                    	jQueryObject tbody = jQuery.Select("tbody", _table);

                        // Sorts newest first. For a modified at 1000 and b at 5000 the comparer
                        // returns 4000, so b sorts ahead of a.
                        listTd.Sort(delegate(PnxThingData a, PnxThingData b) { return (int)(b.utc_modified - a.utc_modified); });

                        foreach (PnxThingData td in listTd)
                        {
                            GridData gd = (GridData)td.thing;
                            // Gallery mode also skips any returned grid whose shared flag is off.
                            if (sharedOnly && !gd.shared) continue;
                            jQueryObject tr = jQuery.FromHtml("<tr/>").AppendTo(tbody);
                            String url = MakeGdUrl(gd);
                            jQueryObject img = jQuery.FromHtml("<img class='GridImg'>").Attribute("src", url);
                            // The thumbnail cell holds the grid and a popup-class clone of its
                            // image in jQuery data. UpGrid moves that clone, not the thumbnail.
                            // Hover shows and hides the popup, and ListBtns adds the owner's
                            // buttons.
                            jQuery.FromHtml("<td/>").AppendTo(tr)
                                .Append(img)
                                .Data("src", url)
                                .Data("grid", gd)
                                .Data("img", img.Clone().RemoveClass("GridImg").AddClass("GridPopImg"))
                                .MouseEnter(UpGrid)
                                .MouseLeave(DownGrid)
                                .Append(ListBtns(gd));
                            jQuery.FromHtml("<td/>").AppendTo(tr).Append(jQuery.FromHtml("<span/>").Text(gd.name));
                            // A missing user name shows as unknown.
                            jQuery.FromHtml("<td/>").AppendTo(tr).Append(jQuery.FromHtml("<span/>").Text(gd.userName ?? "unknown"));
                            // Unlike the other text cells, this one is set as HTML, wrapping the
                            // formatted modification time in a span.
                            jQuery.FromHtml("<td/>").AppendTo(tr).Html("<span>" + Strings.NiceDate(new Date((int)gd.utc_modified)) + "</span>");
                        }
                    }
                    else
                    {
                        jQuery.FromHtml("<h3><a href='new-grid.html'>create your first grid</a></h3>").AppendTo(_hostEl);
                    }
                })
                .Commit();
        }

        public static void UpGrid(jQueryEvent e)
        {
            // Clears any earlier popup first so that only one exists at a time.
            DownGrid(e);

            jQueryObject el = jQuery.FromElement(e.Target).Closest("td");
            jQueryObject img = (jQueryObject)el.GetDataValue("img");
            // The popup starts hidden so it is not seen at its CSS top-right spot before UpGridPos
            // places it.
            jQueryObject popped = _poppedGrid = jQuery.FromHtml("<div style='visibility:hidden' class='PoppedGrid'/>").AppendTo(Document.Body);
            // Positioning runs once after a deferral and again when the image loads, because the
            // popup's size changes once the image arrives.
            img.RemoveClass("GridImg")
                .AddClass("GridPopImg")
                .AppendTo(popped)
                .Bind("load", delegate(jQueryEvent a) { UpGridPos(popped, el); });
            Snsb.Defer(delegate { UpGridPos(popped, el); });
        }
        private static void UpGridPos(jQueryObject my, jQueryObject of)
        {
            // jQuery UI position puts the popup's left-center 5px right of the cell's
            // right-center, fitting or flipping it to stay within the window.
            my.Plugin<PositionObject>().Position(new PositionOptions(
                 "my", "left center",
                 "at", "right+5 center",
                 "of", of,
                 "collision", "fit flipfit",
                 "within", Window.Self));
            my.CSS("visibility", "visible");
            // Keeps the popup below the toolbar. With a toolbar height of 40, a scrollTop of 200
            // and an offset top of 220, yTop is 20, so top becomes 240px.
            Int32 yTop = my.GetOffset().Top - Document.Body.ScrollTop;
            if (yTop < PnxToolbar.Height)
            {
                my.CSS("top", (PnxToolbar.Height + Document.Body.ScrollTop).ToString() + "px");
            }
        }
        public static void DownGrid(jQueryEvent e)
        {
            if (_poppedGrid != null) _poppedGrid.Remove();
            _poppedGrid = null;
        }

        public static String MakeGdUrl(GridData gd)
        {
            String url = Uri.Join(Config.AppPath, "db/grid/images", gd.fileName);
            // Grids modified within the last 3,600,000 ms (one hour) have their URL passed through
            // Uri.Instisize. Older ones use the plain image path, the same one MakeGridUrl
            // returns.
            if (Date.Now.GetTime() - gd.utc_modified < 3600000) return Uri.Instisize(url);
            return url;
        }
        public static String MakeGridUrl(String fileName)
        {
            return Uri.Join(Config.AppPath, "db/grid/images", fileName);
        }

        /// <summary>
        /// Reads the record for fileName, updates its metadata and writes it back under the current
        /// user, as a sub-chain committed into awp. gd is shared between the steps, so the store
        /// step depends on the step before it having filled gd.
        /// </summary>
        public static void SaveAw(Await awp, String fileName, String name)
        {
            GridData gd = null;
            new Await()
                .AddFn(Surface.SpinnerOn)
                .AddDl(delegate(Await aw)
                {
                    PnxThings.RetrieveListAw(aw, fileName, null, ThingType.GridData, false);
                })
                .AddDx(delegate(Await aw)
                {
                    List<PnxThingData> list = (List<PnxThingData>)aw.Result;
                    // If the first entry is null, a new GridData is created, so a first save makes
                    // a new record. Otherwise fields not set below, such as shared, are kept.
                    gd = (GridData)(list[0] == null ? null : list[0].thing) ?? new GridData();
                    gd.name = name;
                    gd.fileName = fileName;
                    gd.utc_modified = Date.Now.GetTime();
                    gd.ownerId = Snsb.MasterId;
                    gd.userName = Config.UserName;
                })
                .AddDl(delegate(Await aw)
                {
                    // The existing shared flag is written back, so saving does not change gallery
                    // visibility.
                    PnxThings.StoreThingAw(aw, fileName, Snsb.MasterId, ThingType.GridData, gd.shared, gd);
                    Snsb.Ping(GridPingItems.SaveGrid);
                })
                .AddFn(Surface.SpinnerOff)
                .Commit(awp);
        }

        public static jQueryObject ListBtns(GridData gd)
        {
            // Only the grid's owner gets the button strip. Anyone else gets an empty jQuery
            // object, which adds nothing when appended to the cell.
            if (gd.ownerId == Snsb.MasterId)
            return jQuery.FromHtml("<div class='ListBtnContainer'/>")
                .Append(EditBtn(gd))
                .Append(SharedBtn(gd))
                .Append(DeleteBtn(gd))
                .Append(FBShareBtn(gd));
            return jQuery.FromObject(null);
        }
        public static jQueryObject EditBtn (GridData gd)
        {
            // Reuses the site's delete-button element, which the GridEditBtn class restyles. The
            // GridData class is what every click handler searches for with Closest.
            jQueryObject button = PnxSite.DeleteBtn();
            button.Data("GridData", gd)
                .AddClass("GridEditBtn GridData")
                .Attribute("title", "edit this grid")
                .Click(EditEv);
            return button;
        }
        public static void EditEv(jQueryEvent e)
        {
            // The click may land on a child element, so the handler climbs to the nearest
            // .GridData holder to read the stored grid.
            jQueryObject el = jQuery.FromElement(e.Target).Closest(".GridData");
            if (el.Length > 0)
            {
                GridData gd = (GridData)el.GetDataValue("GridData") ?? new GridData();
                new Await()
                    .AddAw(PnxClipboard.RetrieveClipboardAw)
                    .AddDx(delegate(Await a)
                    {
                        // NewGrid.LoadTheMuro reads this session entry on new-grid.html to reopen
                        // the grid for editing.
                        Storage.SetSession(NewGrid.MuroReeditKey, gd);
                        Window.Location.Href = "new-grid.html";
                    })
                    .Commit();
            }
        }

        public static jQueryObject DeleteBtn(GridData gd)
        {
            jQueryObject button = PnxSite.DeleteBtn();
            button.Data("GridData", gd)
                .AddClass("GridDeleteBtn GridData")
                .Attribute("title", "delete this grid")
                .Click(DeleteEv);
            return button;
        }
        public static void DeleteEv(jQueryEvent e)
        {
            jQueryObject el = jQuery.FromElement(e.Target).Closest(".GridData");
            if (el.Length > 0)
            {
                GridData gd = (GridData)el.GetDataValue("GridData") ?? new GridData();
                // Deletion goes ahead only when the confirmation result is true.
                new Await()
                    .AddAw(Pop.OkCancelAw, "delete for sure?")
                    .AddAw(Await.RequireResultAw, true)
                    .AddFn(Surface.SpinnerOn)
                    .AddDl(delegate(Await aw)
                    {
                        PnxThings.RemoveThingAw(aw, gd.fileName);
                        Snsb.Ping(GridPingItems.DeleteGrid, gd.name);
                    })
                    .AddFn(Surface.SpinnerOff)
                    .AddDx(delegate(Await a)
                    {
                        // After the server removal, the row is dropped from the table without
                        // reloading the list.
                        el.Closest("tr").Remove();
                    })
                    .Commit();
            }
        }
        public static jQueryObject SharedBtn(GridData gd)
        {
            jQueryObject div = jQuery.FromHtml("<div><input type='checkbox'/>gallery</div>");
            div.Data("GridData", gd)
                .AddClass("GridShareBtn GridData")
                .Attribute("title", "share this grid with others in our gallery")
                .Click(ShareEv)
                .Find("input").Attribute(new Dictionary("checked", gd.shared));
            return div;
        }
        public static void ShareEv(jQueryEvent e)
        {
            jQueryObject el = jQuery.FromElement(e.Target).Closest(".GridData");
            if (el.Length > 0)
            {
                GridData gd = (GridData)el.GetDataValue("GridData") ?? new GridData();
                // The new state is derived from the stored grid, and the checkbox is set to match
                // it. The box therefore follows gd.shared even though a native click on it also
                // toggles it.
                Boolean shared = !gd.shared;
                el.Find("input").Attribute(new Dictionary("checked", shared));
                gd.shared = shared;
                // Stored without waiting, through Await.AsyncAw, and with null as the owner
                // argument.
                PnxThings.StoreThingAw(Await.AsyncAw, gd.fileName, null, ThingType.GridData, gd.shared, gd);
            }
        }
        public static jQueryObject FBShareBtn(GridData gd)
        {
            // No click handler is bound here; the button comes from FacebookCommon, built from the
            // file name.
            jQueryObject button = FacebookCommon.FbShareBtn(gd.fileName, "share");
            button.Data("GridData", gd)
                .AddClass("GridFbShareBtn GridData")
                .Attribute("title", "share this grid on Facebook");
            return button;
        }
    }
}
