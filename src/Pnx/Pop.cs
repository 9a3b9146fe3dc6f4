/*
 * Shows a modal message box over a grey cover and reports the pressed button to an Await.
 * OkCancelAw takes a message or a function that fills PopOptions. Show adds the styles once,
 * builds the cover and box, and has AddButton wire each button to run its handler, remove both
 * elements and call Done.
 */
using System;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;

namespace PnxCommon
{
    public class PopOptions
    {
        public string Msg;
        public string Classes;
        public string OkFace;
        public string CancelFace;
        public jQueryEventHandler OkFn;
        public jQueryEventHandler CancelFn;
        public Action<PopOptions> ModifyFn;
        /// <summary>
        /// Set by Show before ModifyFn runs, so ModifyFn can reach the box through Element.
        /// </summary>
        public Pop Pop;
    }

    /// <summary>A modal dialog: OK runs OkFn before it goes (to read inputs), done with true; Cancel, false.</summary>
    public class Pop
    {
        private const string Css = @"
div.PopCover { position: fixed; top: 0; left: 0; right: 0; bottom: 0; z-index: 9998; background: rgba(0,0,0,.3); }
div.Pop { position: fixed; top: 50%; left: 50%; transform: translate(-50%, -50%); z-index: 9999; min-width: 240px;
    padding: 20px; background: #FFF; border: 1px solid #999; text-align: center; font: 15px/1.5 sans-serif; }
div.Pop button { margin: 16px 6px 0; min-width: 80px; }
";
        public jQueryObject Element;

        [AlternateSignature]
        public static extern void OkCancelAw(Await aw, Action<PopOptions> configure);
        public static void OkCancelAw(Await aw, object msgOrConfigure)
        {
            PopOptions po = new PopOptions();
            // A function argument fills the options; anything else is the message text.
            if (Type.GetScriptType(msgOrConfigure) == "function") ((Action<PopOptions>)msgOrConfigure)(po);
            else po.Msg = (string)msgOrConfigure;
            Show(aw, po, true);
        }

        public static void Ok(string msg)
        {
            PopOptions po = new PopOptions();
            po.Msg = msg;
            // The fresh Await has no parent, so the button's Done resumes nothing.
            Show(new Await(), po, false);
        }

        private static void Show(Await aw, PopOptions po, bool cancel)
        {
            MyCss.AddStyleOnce(typeof(Pop).FullName, Css);
            jQueryObject cover = jQuery.FromHtml("<div class='PopCover'/>").AppendTo(Document.Body);
            jQueryObject el = jQuery.FromHtml("<div class='Pop'><div class='PopMsg'/></div>").AddClass(po.Classes).AppendTo(Document.Body);
            // Msg goes in as HTML, so markup in it renders.
            el.Find(".PopMsg").Html(po.Msg ?? "");
            po.Pop = new Pop();
            po.Pop.Element = el;
            AddButton(aw, po, cover, true);
            if (cancel) AddButton(aw, po, cover, false);
            // Runs after both buttons exist, so it can change them.
            if (po.ModifyFn != null) po.ModifyFn(po);
        }

        private static void AddButton(Await aw, PopOptions po, jQueryObject cover, bool ok)
        {
            jQuery.FromHtml("<button type='button'/>")
                .AddClass(ok ? "OkBtn" : "CancelBtn")
                .Html(ok ? po.OkFace ?? "OK" : po.CancelFace ?? "Cancel")
                .AppendTo(po.Pop.Element)
                .Click(delegate(jQueryEvent e)
                {
                    jQueryEventHandler fn = ok ? po.OkFn : po.CancelFn;
                    if (fn != null) fn(e);
                    cover.Remove();
                    po.Pop.Element.Remove();
                    // Done comes after the handler and the removal: OK gives true, Cancel false,
                    // and the chain goes on with the box gone.
                    aw.Done(ok);
                });
        }
    }
}
