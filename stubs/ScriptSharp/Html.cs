// Stand-in for Script#'s System.Html: the browser's objects that the files call, for the build's translator.
namespace System.Html {
    using System.Runtime.CompilerServices;
    [ScriptName("window")]
    public static class Window {
        public static extern Location Location { get; }
        public static extern object Self { get; }
        public static extern int SetTimeout(Action callback, int milliseconds);
    }
    public sealed class Location {
        public extern string Href { get; set; }
        public extern void Reload(bool forceGet);
    }
    [ScriptName("document")]
    public static class Document {
        public static extern Element Body { get; }
    }
    public abstract class Element {
        public extern int ScrollTop { get; set; }
    }
}
namespace System.Html.Media.Graphics {
    public abstract class CanvasContext2D { }
}
