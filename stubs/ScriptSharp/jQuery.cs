// Stand-in for Script#'s jQueryApi import library: the jQuery members that the files call, for the build's translator.
namespace jQueryApi {
    using System;
    using System.Html;
    using System.Runtime.CompilerServices;
    public delegate void jQueryEventHandler(jQueryEvent e);
    public delegate void AjaxRequestCallback(object data, string textStatus, jQueryXmlHttpRequest request);
    public delegate void AjaxErrorCallback(jQueryXmlHttpRequest request, string textStatus, Exception error);
    public static class jQuery {
        [ScriptAlias("jQuery")] public static extern jQueryObject Select(string selector);
        [ScriptAlias("jQuery")] public static extern jQueryObject Select(string selector, jQueryObject context);
        [ScriptAlias("jQuery")] public static extern jQueryObject FromHtml(string html);
        [ScriptAlias("jQuery")] public static extern jQueryObject FromElement(Element element);
        [ScriptAlias("jQuery")] public static extern jQueryObject FromObject(object o);
        [ScriptAlias("jQuery")] public static extern void OnDocumentReady(Action callback);
        public static extern void GetScript(string url, Action callback);
        public static extern void Ajax(jQueryAjaxOptions options);
    }
    public class jQueryObject {
        public extern int Length { get; }
        public extern Element this[int index] { get; }
        [ScriptSkip] public extern T Plugin<T>() where T : jQueryObject;
        public extern jQueryObject AddClass(string className);
        public extern jQueryObject RemoveClass(string className);
        public extern jQueryObject Append(jQueryObject content);
        public extern jQueryObject AppendTo(jQueryObject target);
        public extern jQueryObject AppendTo(Element target);
        [ScriptName("attr")] public extern jQueryObject Attribute(string name, string value);
        [ScriptName("attr")] public extern jQueryObject Attribute(Dictionary nameValues);
        [ScriptName("attr")] public extern string GetAttribute(string name);
        [ScriptName("css")] public extern jQueryObject CSS(string name, string value);
        [ScriptName("css")] public extern jQueryObject CSS(Dictionary nameValues);
        public extern jQueryObject Data(string key, object value);
        [ScriptName("data")] public extern object GetDataValue(string key);
        [ScriptName("width")] public extern int GetWidth();
        /// <summary>
        /// Only a string is accepted here, while jQuery's width() also takes a number, read as
        /// pixels; Height below is declared the same way.
        /// </summary>
        public extern jQueryObject Width(string value);
        [ScriptName("height")] public extern int GetHeight();
        public extern jQueryObject Height(string value);
        [ScriptName("offset")] public extern jQueryPosition GetOffset();
        [ScriptName("val")] public extern string GetValue();
        public extern jQueryObject Text(string text);
        public extern jQueryObject Html(string html);
        public extern jQueryObject Find(string selector);
        public extern jQueryObject Closest(string selector);
        public extern jQueryObject Clone();
        public extern jQueryObject Empty();
        public extern jQueryObject Remove();
        public extern jQueryObject Hide();
        public extern jQueryObject Focus();
        public extern jQueryObject Click();
        public extern jQueryObject Click(jQueryEventHandler handler);
        [ScriptName("mouseenter")] public extern jQueryObject MouseEnter(jQueryEventHandler handler);
        [ScriptName("mouseleave")] public extern jQueryObject MouseLeave(jQueryEventHandler handler);
        public extern jQueryObject Load(jQueryEventHandler handler);
        public extern jQueryObject Bind(string eventName, jQueryEventHandler handler);
        public extern jQueryObject Unbind(string eventName);
    }
    public sealed class jQueryPosition {
        /// <summary>
        /// Only Top is declared, while the object jQuery's offset() returns also carries left.
        /// </summary>
        public extern int Top { get; }
    }
    public class jQueryEvent {
        public extern Element Target { get; }
        public extern int PageX { get; }
        public extern int PageY { get; }
        public extern void PreventDefault();
        public extern void StopPropagation();
    }
    public sealed class jQueryXmlHttpRequest {
        /// <summary>
        /// Only Status is declared, while jQuery's jqXHR also exposes responseText, statusText and
        /// readyState.
        /// </summary>
        public extern int Status { get; }
    }
    [ScriptName("Object")]
    public sealed class jQueryAjaxOptions {
        public extern jQueryAjaxOptions();
        public string Url;
        public object Data;
        public string Type;
        public string ContentType;
        public string DataType;
        public AjaxRequestCallback Success;
        public AjaxErrorCallback Error;
    }
}
namespace jQueryApi.UI {
    using System;
    using System.Runtime.CompilerServices;
    public sealed class PositionObject : jQueryObject {
        public extern jQueryObject Position(PositionOptions options);
    }
    [ScriptName("Object")]
    public sealed class PositionOptions {
        public extern PositionOptions(params object[] nameValuePairs);
    }
}
