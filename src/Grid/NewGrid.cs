/*
 * Opens a full-window drawing editor for creating or re-editing a grid and saves its image.
 * PopMuro first requires a Facebook connection, then PopIt sizes the drawing area and LoadTheMuro
 * starts the editor, in re-edit mode if MyGrids left a GridData in session storage. The Save
 * button pulls the image, asks for a name when none is known, uploads it and records it through
 * MyGrids.SaveAw. AskContinueAw then offers to leave for the grid list.
 */
namespace Grid
{
    using jQueryApi;
    using PnxCommon;
    using Project;
    using ZendeNex;
    using System;
    using System.Html;

    public static class NewGrid
    {
        private const string MuroStorageKey = "MuroImgStore";
        /// <summary>
        /// Session key shared with MyGrids.EditEv; it holds the GridData to re-edit.
        /// </summary>
        public const string MuroReeditKey = "MuroReeditInfo";

        private static jQueryObject _muro;
        /// <summary>
        /// Grid name; while it is empty, AskNameSave still has to prompt for one.
        /// </summary>
        private static String _name = "";

        /// <summary>
        /// File name the drawing is uploaded under: a fresh id plus .png, or the existing file name
        /// when re-editing.
        /// </summary>
        private static String _muroImageInstanceName;
        /// <summary>
        /// Width trimmed from the drawing area beyond 1206px, reused as the Save button's right
        /// margin.
        /// </summary>
        private static Int32 _rightMargin;

        public static void PopMuro(String selector)
        {
            new Await()
                .AddAw(BrowserUser.WaitSessionLockAw)
                .AddDl(
                    delegate(Await aw)
                    {
                        // When not connected, this step never calls Done, so PopIt does not run
                        // and LoginFb takes over.
                        if (FbApi.IsConnected) aw.Done();
                        else LoginFb();
                    }
                )
                .AddFn(PopIt)
                .Commit();
        }
        private static void LoginFb()
        {
            new Await()
                .AddAw(Pop.OkCancelAw,
                    delegate(PopOptions po)
                    {
                        po.Msg = "We need a Facebook&trade; login so that<br>you can create, save, and share grids.<br>Thank you!";
                        po.Classes = "NewGridLogin";
                        po.OkFace = "Login to Facebook&trade;";
                        po.OkFn = delegate(jQueryEvent a)
                        {
                            // A successful login reloads the page so that PopMuro runs again while
                            // connected. Any other status sends the user to the site home, as
                            // Cancel does.
                            FbApi.Login(delegate(FbResponse rs)
                            {
                                if (rs.status != "connected")
                                    Window.Location.Href = Config.HostUrl;
                                else
                                    Window.Location.Reload(true);
                            }, Config.FbAppScope);
                        };
                        po.CancelFn = delegate(jQueryEvent a)
                        {
                            Window.Location.Href = Config.HostUrl;
                        };
                    })
                .AddAw(Await.RequireResultAw, true)
                .Commit();
        }
        
        private static void PopIt()
        {
            Snsb.Ping(GridPingItems.NewGrid);

            // Hides the regular page sections so the drawing pad fills the window.
            jQuery.Select("#header-wrap, #nav-wrap, #main-wrap, #footer-wrap").Hide();

            jQueryObject area = _muro = jQuery.FromHtml("<div class='DrawPad'/>").AppendTo(Document.Body);

            Double width = area.GetWidth();
            // For a 1500px-wide area, _rightMargin becomes 294 and the width 1206. The height cap
            // below is then 846, so a 900px-high area shrinks to 846px.
            if (width > 1206)
            {
                _rightMargin = (Int32)(width - 1206);
                width = 1206;
                area.CSS("right", "").Width(width + "px");
            }
            Double hgt = area.GetHeight();
            Double hgtx = width - 360;
            if (hgtx < hgt)
            {
                area.CSS("bottom", "").Height(hgtx + "px");
            }

            // Deferred so the area is in the document and sized before the editor loads.
            Snsb.Defer(delegate
            {
                _muroImageInstanceName = Snsb.NewId + ".png";
                LoadTheMuro(area);
            });

        }


        private static void LoadTheMuro(jQueryObject area)
        {
            String background = "rgba(255, 255, 255, 1.0)";
            // A GridData left by MyGrids.EditEv switches to re-edit mode. Its name and file name
            // are reused, so saving overwrites the same image. The key is removed so that a later
            // visit starts a fresh grid.
            GridData gd = (GridData)Storage.GetSession(MuroReeditKey);
            if (gd != null)
            {
                _name = gd.name;
                _muroImageInstanceName = gd.fileName;
                Storage.RemoveSession(MuroReeditKey);
                // The stored image, via Uri.Uniqueify, becomes the editor's starting background
                // instead of plain white.
                background = Uri.Uniqueify(MyGrids.MakeGridUrl(gd.fileName));
            }
            // Fetches the plugin script, then initializes damuro on the area with the chosen
            // background. On done or fail the editor hides and removes itself.
            jQuery.GetScript(Uri.Join(Config.PnxUrl, "muro/jquery.deviantartmuro.js"),
                delegate
                {
                    Script.Literal
                    (@"
{0}.damuro({{
    sandbox:    '/files/pnx/muro/deviantart_muro_sandbox.html',
    background: {1},
    splashText: 'Click dat thang to get phat wit dA muro',
    splashCss: {{
        color: '#33a'
        }},
    autoload: true
    }})
    //.one('click', function () {{ $(this).damuro().open(); }})
    .damuro()
    .done(function (data) {{
            if (data.image && !/\'/.test(data.image)) {{
                $('body').css('backgroundImage', ""url('"" + data.image + ""')"");
            }}
            $(this).hide().damuro().remove();
        }})
    .fail(function (data) {{
            $(this).hide().damuro().remove();
            if (data.error) {{
                $('body').append('<p>All aboard the fail whale: ' + data.error + '.</p>');
            }} else {{
                $('body').append(""<p>Be that way then, don't edit anything.</p>"");
            }}
        }});",
                    area, background
                    );
                });
            // After 500 ms, adds the Save button with the trimmed right margin, wires it to
            // GetMuroImage and clears window.onbeforeunload.
            Snsb.Defer(delegate
            {
                jQuery.FromHtml("<div id='DoneBtnHider'><a href='javascript:;' id='NewDoneBtn' class='wsite-button wsite-button-small wsite-button-highlight'>Save</a></div>")
                    .AppendTo(Document.Body)
                    .CSS(new Dictionary("margin-right", _rightMargin));
                jQuery.Select("#NewDoneBtn").Click(GetMuroImage);
                Script.Literal("window.onbeforeunload = undefined");
            }, 500);
        }

        private static void GetMuroImage(jQueryEvent e)
        {
            // Asks the editor for its image; the callback receives a dictionary whose image entry
            // holds the picture.
            Script.Literal
            (
            @"{0}.damuro().query('image', null,{1})", _muro, 
            new Action<object>(delegate(object data)
            {
                if (data != null)
                {
                    new Await()
                        .AddAw(PnxClipboard.RetrieveClipboardAw)
                        .AddDx(delegate(Await a)
                        {
                            Dictionary result = (Dictionary)data;
                            String image = (String)result["image"];
                            Inform.Event(Script.Literal("arguments"), String.Format("Image size {0}", image.Length));
                            // Only a value that HyperImg accepts as a data image goes on to naming
                            // and saving.
                            if (HyperImg.IsDataImg(image))
                            {
                                AskNameSave(image);
                            }
                        })
                        .Commit();
                }
            })
            );
        }

        private static void AskNameSave(String dataImg)
        {
            Await aw = new Await();
            // The name prompt appears only while no name is known; re-edited grids keep theirs.
            if (String.IsNullOrEmpty(_name))
            {
                aw.AddAw(Pop.OkCancelAw,
                delegate(PopOptions po)
                {
                    po.Msg = "Name your grid<br><input type='text' id='NameYourGrid'>";
                    po.OkFn = delegate(jQueryEvent a)
                    {
                        // The typed name is read, trimmed, when OK is pressed.
                        _name = po.Pop.Element.Find("#NameYourGrid").GetValue().Trim();
                    };
                    po.ModifyFn = delegate(PopOptions a)
                    {
                        Snsb.Defer(delegate
                        {
                            // Focus is deferred until the popup's input exists in the page.
                            po.Pop.Element.Find("#NameYourGrid").Click().Focus();
                        }
                        );
                    };
                })
                .AddAw(Await.RequireResultAw, true);
            }
            // Uploads the image under the instance name, then records it with MyGrids.SaveAw. An
            // Ajax load error shows a message, turns the spinner off and aborts the chain.
            aw.AddFn(Surface.SpinnerOn)
                .AddAw(HyperImg.UploadDataImgAw, _muroImageInstanceName, dataImg)
                .AddDl(delegate(Await a)
                {
                    MyGrids.SaveAw(a, _muroImageInstanceName, _name);
                    Snsb.Ping(GridPingItems.NameGrid, _name);
                })
                .HandleDl("Ajax Load Error", delegate(Await a)
                {
                    Pop.Ok("Unable to save image at this time<br>possibly it is too large");
                    Surface.SpinnerOff();
                    a.Abort();
                })
                .AddFn(Surface.SpinnerOff)
                .AddAw(AskContinueAw)
                .Commit();
        }
        public static void AskContinueAw(Await awp)
        {
            // Done is the OK button, and RequireResultAw with true comes before the step that
            // removes the editor and opens my-grids.html.
            new Await()
            .AddAw(Pop.OkCancelAw,
            delegate(PopOptions po)
            {
                po.Msg = "continue editing?";
                po.OkFace = "Done";
                po.CancelFace = "Continue";
            })
            .AddAw(Await.RequireResultAw, true)
            .AddDx(delegate(Await a)
            {
                Script.Literal("{0}.damuro().remove()", _muro);
                Window.Location.Href = "my-grids.html";
            })
            .Commit(awp);
        }
   }
}
