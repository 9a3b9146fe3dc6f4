/*
 * Sets up the Grid page once the site is ready and the session lock is available. It registers
 * styles, then looks for #Grid, #MyGrids and #Gallery in that order, and hands only the first
 * match to its view. The found element is kept in a shared static field. A helper appends a
 * textarea under that stored element and builds a list view on it after clipboard data is
 * retrieved. Grid action names are declared as constants.
 */
using System;
using System.Serialization;
using System.Runtime.CompilerServices;
using jQueryApi;
using ZendeNex;
using PnxCommon;
using System.Html;
using System.Html.Media.Graphics;
using Project;
namespace Grid {
    public static class GridMain {
        /// <summary>
        /// Styles added by the static constructor through AddStyleOnce, keyed by this class's full
        /// name.
        /// </summary>
        const string Css = @"
#Grid {
    position: relative;
    top: 0;
    left: 0;
    background: transparent;
    text-align: left;
    width: 100%;
    height: 700px;
}
#Grid .DrawPad, #Grid .TextPad {
    position: relative;
}
div.DrawPad { /* on laptop is 1206 x 684 */
    position: absolute;
    padding: 0;
    margin: 0;
    top: 31px;
    left: 0;
    right: 0;
    bottom: 0;
    z-index: 10;
}
#Muro {
    position: absolute;
    top: 100px;
    left: 0;
    width: 100%;
    height: 1000px;
}
#DoneBtnHider {
    position: absolute;
    right: 0;
    top: 38px;
    width: 100px;
    background: #F5F5F5;
    height: 30px;
    z-index: 100;
}
#NewDoneBtn {
    position: absolute;
    /*background: #008dfd;*/
}
.NewGridLogin button.OkBtn {
    width: 150px !important;
}
";
        const string Html = @"
<div id='Muro'></div>
<div id='tabs'>
  <ul>
    <li><a href='#DrawPad'>Drawing Pad</a></li>
    <li><a href='#TextPad'>Text Pad</a></li>
  </ul>
  <div id='DrawPad'><p>stuff 1</p></div>
  <div id='TextPad'><p>stuff 2</p></div>
</div>
";
        const string ListName = "GridList";
        const string ListId = "Grid";
        const string ListIdSelector = "#" + ListId;
        const string GridClipboardKey = "Grid";
        internal const string ClipboardGridImagesKey = "GridImages";
        /// <summary>
        /// Element found by the start-up search; PopTinyMce searches inside it, so it must be set
        /// before that helper runs.
        /// </summary>
        static jQueryObject _gridEl;
        static GridMain() {
            Inform.Event(Script.Literal("arguments"), "GridMain begin");
    
            // The delegate runs only after both awaited steps have finished, so the DOM searches
            // below happen after the site ready step.
            new Await()
                .AddAw(NsbSite.ReadyAw)
                .AddAw(BrowserUser.WaitSessionLockAw)
                .AddDx(delegate(Await a) {
                    Config.Debug = false;
                    MyCss.AddStyleOnce(typeof(GridMain).FullName, Css);
                    
                    // Ordinary DOM search for editing a Grid ... use #Grid
                    _gridEl = jQuery.Select(ListIdSelector);
                    // Each branch returns on a match, so a page with several of these containers
                    // is handled by the first one only; for example, a page with both #Grid and
                    // #Gallery gets the editing view.
                    if (_gridEl.Length > 0) {
                        NewGrid.PopMuro(ListIdSelector);
                        Inform.Event(Script.Literal("arguments"), "GridMain end #" + ListId);
                        return;
                    }
                    
                    // PNX DOM search for showing personal Grids ... use #MyGrids
                    const string MyGridsSelector = "#MyGrids";
                    _gridEl = jQuery.Select(MyGridsSelector);
                    if (_gridEl.Length > 0) {
                        MyGrids.Show(_gridEl);
                        Inform.Event(Script.Literal("arguments"), "GridMain end " + MyGridsSelector);
                        return;
                    }
                    
                    // PNX DOM search for showing anonymous Grids ... use #Gallery
                    const string GalleryGridsSelector = "#Gallery";
                    _gridEl = jQuery.Select(GalleryGridsSelector);
                    if (_gridEl.Length > 0) {
                        // Unlike #MyGrids, the gallery container is emptied before filling, and
                        // Show gets true for this case.
                        _gridEl.Empty();
                        MyGrids.Show(_gridEl, true);
                        Inform.Event(Script.Literal("arguments"), "GridMain end " + GalleryGridsSelector);
                        return;
                    }
                    // Reached when none of the three containers exists, so nothing is shown.
                    Inform.Event(Script.Literal("arguments"), "GridMain end");
                }).Commit();
        }
        static void PopTinyMce(string selector) {
            // Searches only within _gridEl, so this depends on the static constructor having found
            // a container first.
            jQueryObject el = jQuery.Select(selector, _gridEl);
            var area = jQuery.FromHtml("<textarea class='TextPad'/>").AppendTo(el);
            // The list view is built only after clipboard retrieval completes.
            new Await()
            .AddAw(PnxClipboard.RetrieveClipboardAw)
            .AddDl(delegate(Await aw) {
                // Sizes the view to 700 by 600 and turns off the gear and star controls.
                PnxListView.InitAw(aw, ListName, area, delegate(PnxListView vw) {
                    vw.Width = 700;
                    vw.Height = 600;
                    vw.Gear = false;
                    vw.Stars = false;
                });
            }).Commit();
        }
    }
    /// <summary>
    /// Grid action names, declared alongside whatever PingItems provides.
    /// </summary>
    public abstract class GridPingItems : PingItems {
        public const string NewGrid = "NewGrid";
        public const string NameGrid = "NameGrid";
        public const string SaveGrid = "SaveGrid";
        public const string DeleteGrid = "DeleteGrid";
    }
}
