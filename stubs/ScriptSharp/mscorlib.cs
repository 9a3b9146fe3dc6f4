// Stand-in for Script#'s mscorlib: the C# declarations that the files call, for the build's translator.
// Nothing here is translated; each member says its JavaScript name where it is not the camel-cased one.
namespace System.Runtime.CompilerServices {
    public sealed class AlternateSignatureAttribute : Attribute { }
    public sealed class ImportedAttribute : Attribute { }
    public sealed class IgnoreNamespaceAttribute : Attribute { }
    public sealed class ScriptSkipAttribute : Attribute { }
    public sealed class ScriptFieldAttribute : Attribute { }
    public sealed class ScriptNameAttribute : Attribute { public extern ScriptNameAttribute(string name); }
    public sealed class ScriptAliasAttribute : Attribute { public extern ScriptAliasAttribute(string alias); }
    public sealed class ExtensionAttribute : Attribute { }
}
namespace System.Serialization {
    [Runtime.CompilerServices.ScriptName("JSON")]
    public static class Json {
        public static extern string Stringify(object o);
    }
}
namespace System.Collections.Generic {
    using System.Runtime.CompilerServices;
    public interface IEnumerator<T> { T Current { get; } bool MoveNext(); }
    [ScriptName("Array")]
    public sealed class List<T> {
        public extern List();
        [ScriptName("length")] public extern int Count { get; }
        public extern T this[int index] { get; set; }
        [ScriptName("push")] public extern void Add(T item);
        [ScriptName("includes")] public extern bool Contains(T item);
        /// <summary>
        /// This maps to JavaScript's Array sort, which is stable, unlike .NET's List&lt;T&gt;.Sort,
        /// which may reorder elements that compare equal.
        /// </summary>
        public extern void Sort(Func<T, T, int> compare);
        public extern IEnumerator<T> GetEnumerator();
    }
}
namespace System {
    using System.Runtime.CompilerServices;
    public class Object {
        public extern Object();
        public virtual extern string ToString();
    }
    public abstract class ValueType { }
    public abstract class Enum : ValueType { }
    public struct Void { }
    public struct Boolean { }
    public struct Char { }
    public struct Byte { }
    public struct SByte { }
    public struct Int16 { }
    public struct UInt16 { }
    public struct Int32 { }
    public struct UInt32 { }
    public struct Int64 { }
    public struct UInt64 { }
    public struct Single { }
    public struct Double { }
    public struct Decimal { }
    public struct IntPtr { }
    public struct UIntPtr { }
    public struct Nullable<T> where T : struct { }
    public struct RuntimeTypeHandle { }
    public struct RuntimeFieldHandle { }
    public struct RuntimeMethodHandle { }
    public abstract class Attribute { }
    public enum AttributeTargets { All = 32767 }
    public sealed class AttributeUsageAttribute : Attribute { public extern AttributeUsageAttribute(AttributeTargets on); }
    public sealed class ParamArrayAttribute : Attribute { }
    public abstract class Array { }
    public abstract class Delegate { }
    public abstract class MulticastDelegate : Delegate { }
    public delegate void Action();
    public delegate void Action<T>(T a);
    public delegate void Action<T1, T2>(T1 a, T2 b);
    public delegate void Action<T1, T2, T3>(T1 a, T2 b, T3 c);
    public delegate void Action<T1, T2, T3, T4>(T1 a, T2 b, T3 c, T4 d);
    public delegate void Action<T1, T2, T3, T4, T5>(T1 a, T2 b, T3 c, T4 d, T5 e);
    public delegate TR Func<TR>();
    public delegate TR Func<T, TR>(T a);
    public delegate TR Func<T1, T2, TR>(T1 a, T2 b);
    public sealed class String {
        [ScriptAlias("ss.format")] public static extern string Format(string format, params object[] args);
        [ScriptAlias("ss.isNullOrEmpty")] public static extern bool IsNullOrEmpty(string s);
        public extern int Length { get; }
        public extern string Substr(int start);
        public extern string Substr(int start, int length);
        public extern string[] Split(string separator);
        public extern int IndexOf(string s);
        public extern int LastIndexOf(string s);
        public extern bool StartsWith(string s);
        public extern string Trim();
        /// <summary>
        /// JavaScript's replaceAll treats patterns such as $&amp; in the replacement text
        /// specially, while .NET's Replace inserts newText literally.
        /// </summary>
        [ScriptName("replaceAll")] public extern string Replace(string oldText, string newText);
        [ScriptAlias("decodeURIComponent")] public extern string DecodeUriComponent();
        [ScriptAlias("encodeURIComponent")] public extern string EncodeUriComponent();
    }
    public sealed class Type {
        public extern string FullName { get; }
        [ScriptAlias("typeof")] public static extern string GetScriptType(object o);
        [ScriptAlias("ss.getField")] public static extern object GetField(object o, string name);
        [ScriptAlias("ss.hasField")] public static extern bool HasField(object o, string name);
    }
    public static class Script {
        public static extern object Literal(string script, params object[] args);
        [ScriptAlias("ss.isValue")] public static extern bool IsValue(object o);
        [ScriptAlias("eval")] public static extern object Eval(string script);
    }
    [ScriptName("Object")]
    public sealed class Dictionary {
        public extern Dictionary(params object[] nameValuePairs);
        public extern object this[string key] { get; set; }
    }
    [ScriptName("Error")]
    public class Exception {
        public extern Exception(string message);
        public extern string Message { get; }
    }
    public sealed class Date {
        public extern Date();
        public extern Date(int milliseconds);
        [ScriptAlias("(new Date())")] public static extern Date Now { get; }
        public extern int GetTime();
        public extern string ToLocaleDateString();
        public extern string ToLocaleTimeString();
    }
    public static class Math {
        /// <summary>
        /// This maps to JavaScript's Math.round, which rounds halves up, so 2.5 gives 3 and -2.5
        /// gives -2, unlike .NET's Math.Round, which rounds halves to even and gives 2 and -2.
        /// </summary>
        public static extern int Round(double n);
    }
}
namespace System.Reflection {
    public sealed class DefaultMemberAttribute : Attribute { public extern DefaultMemberAttribute(string name); }
}
