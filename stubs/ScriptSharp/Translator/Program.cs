// The build's stand-in for Script#'s compiler: compiles the surface and src/**/*.cs as one compilation
// with no other reference, prints each error and fails, else writes one JavaScript file per top folder
// of src/. It handles the constructs that the files use and no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 3) { Console.Error.WriteLine("usage: Translator SURFACE_DIR SRC_DIR OUT_DIR"); return 2; }
        var parse = new CSharpParseOptions(LanguageVersion.Latest);
        Func<string, SyntaxTree> read = p => CSharpSyntaxTree.ParseText(File.ReadAllText(p), parse, p.Replace('\\', '/'));
        var surface = Directory.GetFiles(args[0], "*.cs").OrderBy(p => p, StringComparer.Ordinal).Select(read).ToList();
        var src = Directory.GetFiles(args[1], "*.cs", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal).Select(read).ToList();
        var comp = CSharpCompilation.Create("Script", surface.Concat(src), null,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        var errors = comp.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
        foreach (var d in errors) Console.Error.WriteLine(Where(d.Location) + ": error " + d.Id + ": " + d.GetMessage(CultureInfo.InvariantCulture));
        if (errors.Count > 0) return 1;
        Directory.CreateDirectory(args[2]);
        try
        {
            foreach (var group in src.GroupBy(t => Path.GetRelativePath(args[1], t.FilePath).Split('/', '\\')[0]))
            {
                var name = group.Key.EndsWith(".cs") ? Path.GetFileNameWithoutExtension(group.Key) : group.Key;
                var js = new Emitter(comp, new HashSet<SyntaxTree>(src)).File(group);
                File.WriteAllText(Path.Combine(args[2], name + ".js"), "// Built from src/" + group.Key + " by the Script# stand-in; do not edit.\n" + js);
            }
        }
        catch (UnsupportedException e) { Console.Error.WriteLine(Where(e.Node.GetLocation()) + ": error SS0001: " + e.Message); return 1; }
        return 0;
    }

    public static string Where(Location l)
    {
        var s = l.GetLineSpan();
        return s.Path + "(" + (s.StartLinePosition.Line + 1) + "," + (s.StartLinePosition.Character + 1) + ")";
    }
}

class UnsupportedException : Exception
{
    public SyntaxNode Node;
    public UnsupportedException(SyntaxNode node, string what) : base(what + " is not handled: " + node.Kind()) { Node = node; }
}

class Emitter
{
    readonly Compilation _comp;
    readonly HashSet<SyntaxTree> _src;
    SemanticModel _model;
    StringBuilder _sb = new StringBuilder();
    int _indent;
    int _tmp;
    bool _instance;

    public Emitter(Compilation comp, HashSet<SyntaxTree> src) { _comp = comp; _src = src; }

    public string File(IEnumerable<SyntaxTree> trees)
    {
        var namespaces = new List<string>();
        var links = new StringBuilder();
        var statics = new StringBuilder();
        var cctors = new StringBuilder();
        foreach (var tree in trees)
        {
            _model = _comp.GetSemanticModel(tree);
            foreach (var decl in tree.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>())
            {
                var t = _model.GetDeclaredSymbol(decl);
                if (Imported(t)) continue;
                if (!Has(t, "IgnoreNamespace") && !t.ContainingNamespace.IsGlobalNamespace)
                {
                    var parts = t.ContainingNamespace.ToDisplayString().Split('.');
                    for (int i = 1; i <= parts.Length; i++)
                    {
                        var ns = string.Join(".", parts.Take(i));
                        if (!namespaces.Contains(ns)) namespaces.Add(ns);
                    }
                }
                var name = TypeRef(t);
                var baseType = t.BaseType != null && t.BaseType.SpecialType != SpecialType.System_Object && !Imported(t.BaseType) ? TypeRef(t.BaseType) : null;
                if (baseType != null) links.Append("Object.setPrototypeOf(" + name + ".prototype, " + baseType + ".prototype);\n");
                EmitType(decl, t, name, baseType, statics, cctors);
            }
        }
        var head = string.Concat(namespaces.Select(ns => ns.Contains('.') ? ns : "window." + ns).Select(ns => ns + " = " + ns + " || {};\n"));
        return head + _sb + links + statics + cctors;
    }

    void EmitType(ClassDeclarationSyntax decl, INamedTypeSymbol t, string name, string baseType, StringBuilder statics, StringBuilder cctors)
    {
        var ctor = decl.Members.OfType<ConstructorDeclarationSyntax>().FirstOrDefault(c => !c.Modifiers.Any(SyntaxKind.StaticKeyword));
        _instance = true;
        var body = new StringBuilder();
        if (baseType != null) body.Append(Pad(1) + baseType + ".call(this);\n");
        foreach (var m in decl.Members)
        {
            if (m is FieldDeclarationSyntax f && !f.Modifiers.Any(SyntaxKind.StaticKeyword) && !f.Modifiers.Any(SyntaxKind.ConstKeyword))
                foreach (var v in f.Declaration.Variables)
                    body.Append(Pad(1) + "this." + Member(_model.GetDeclaredSymbol(v)) + " = " + Init(v.Initializer?.Value, f.Declaration.Type) + ";\n");
            if (m is PropertyDeclarationSyntax p && IsAuto(p) && !p.Modifiers.Any(SyntaxKind.StaticKeyword))
                body.Append(Pad(1) + "this." + Member(_model.GetDeclaredSymbol(p)) + " = " + Init(p.Initializer?.Value, p.Type) + ";\n");
        }
        _sb.Append(name + " = " + Function(ctor?.ParameterList, ctor?.Body, null, false, body.ToString()) + ";\n");
        foreach (var m in decl.Members)
        {
            bool isStatic = m.Modifiers.Any(SyntaxKind.StaticKeyword) || m.Modifiers.Any(SyntaxKind.ConstKeyword);
            _instance = !isStatic;
            string target = isStatic ? name : name + ".prototype";
            if (m is MethodDeclarationSyntax md && (md.Body != null || md.ExpressionBody != null))
                _sb.Append(target + "." + Member(_model.GetDeclaredSymbol(md)) + " = " + Function(md.ParameterList, md.Body, md.ExpressionBody?.Expression, !md.ReturnType.IsKind(SyntaxKind.PredefinedType) || md.ReturnType.ToString() != "void", null) + ";\n");
            else if (m is ConstructorDeclarationSyntax cd && isStatic)
                cctors.Append("(" + Function(cd.ParameterList, cd.Body, null, false, null) + ")();\n");
            else if (m is FieldDeclarationSyntax f && isStatic && !f.Modifiers.Any(SyntaxKind.ConstKeyword))
                foreach (var v in f.Declaration.Variables)
                    statics.Append(name + "." + Member(_model.GetDeclaredSymbol(v)) + " = " + Init(v.Initializer?.Value, f.Declaration.Type) + ";\n");
            else if (m is PropertyDeclarationSyntax p && IsAuto(p) && isStatic)
                statics.Append(name + "." + Member(_model.GetDeclaredSymbol(p)) + " = " + Init(p.Initializer?.Value, p.Type) + ";\n");
            else if (m is PropertyDeclarationSyntax pp && !IsAuto(pp) && !pp.Modifiers.Any(SyntaxKind.ExternKeyword))
            {
                var parts = new List<string>();
                if (pp.ExpressionBody != null) parts.Add("get: " + Function(null, null, pp.ExpressionBody.Expression, true, null));
                foreach (var a in pp.AccessorList?.Accessors ?? default)
                    parts.Add(a.Keyword.Text + ": " + Function(null, a.Body, a.ExpressionBody?.Expression, a.Keyword.Text == "get", null, a.Keyword.Text == "set" ? "value" : ""));
                _sb.Append("Object.defineProperty(" + target + ", \"" + Member(_model.GetDeclaredSymbol(pp)) + "\", { " + string.Join(", ", parts) + ", configurable: true });\n");
            }
        }
    }

    static bool IsAuto(PropertyDeclarationSyntax p) =>
        p.ExpressionBody == null && p.AccessorList != null && p.AccessorList.Accessors.All(a => a.Body == null && a.ExpressionBody == null)
        && !p.Modifiers.Any(SyntaxKind.ExternKeyword);

    string Init(ExpressionSyntax value, TypeSyntax type)
    {
        if (value != null) return Expr(value);
        switch (_model.GetTypeInfo(type).Type.SpecialType)
        {
            case SpecialType.System_Boolean: return "false";
            case SpecialType.System_Int32: case SpecialType.System_Double: case SpecialType.System_Int64: case SpecialType.System_Single: return "0";
            default: return "null";
        }
    }

    string Pad(int extra) => new string(' ', (_indent + extra) * 4);

    // A function expression; its body is written at one indent deeper than the current line.
    string Function(ParameterListSyntax ps, BlockSyntax body, ExpressionSyntax expr, bool returns, string prologue, string paramText = null)
    {
        var saved = _sb;
        _sb = new StringBuilder();
        _indent++;
        if (prologue != null) _sb.Append(prologue);
        if (body != null) foreach (var s in body.Statements) Stmt(s);
        if (expr != null) Line((returns ? "return " : "") + Expr(expr) + ";");
        _indent--;
        var text = _sb.ToString();
        _sb = saved;
        var names = paramText ?? (ps == null ? "" : string.Join(", ", ps.Parameters.Select(p => p.Identifier.Text)));
        return "function(" + names + ") {\n" + text + Pad(0) + "}";
    }

    void Line(string text) => _sb.Append(Pad(0) + text + "\n");

    void Inner(StatementSyntax s)
    {
        _indent++;
        if (s is BlockSyntax b) foreach (var x in b.Statements) Stmt(x);
        else Stmt(s);
        _indent--;
    }

    void Stmt(StatementSyntax s)
    {
        switch (s)
        {
            case BlockSyntax b: Line("{"); Inner(b); Line("}"); break;
            case LocalDeclarationStatementSyntax ld:
                if (ld.IsConst) break;
                Line("var " + string.Join(", ", ld.Declaration.Variables.Select(v => v.Identifier.Text + (v.Initializer == null ? "" : " = " + Expr(v.Initializer.Value)))) + ";");
                break;
            case ExpressionStatementSyntax es:
                Line((IsLiteral(es.Expression) ? Literal((InvocationExpressionSyntax)es.Expression) : Expr(es.Expression)) + ";");
                break;
            case IfStatementSyntax ifs:
                Line("if (" + Expr(ifs.Condition) + ") {");
                Inner(ifs.Statement);
                var els = ifs.Else;
                while (els != null && els.Statement is IfStatementSyntax elif)
                {
                    Line("} else if (" + Expr(elif.Condition) + ") {");
                    Inner(elif.Statement);
                    els = elif.Else;
                }
                if (els != null) { Line("} else {"); Inner(els.Statement); }
                Line("}");
                break;
            case ReturnStatementSyntax rs: Line(rs.Expression == null ? "return;" : "return " + Expr(rs.Expression) + ";"); break;
            case ForEachStatementSyntax fe:
                var n = _tmp++;
                Line("var $a" + n + " = " + Expr(fe.Expression) + ";");
                Line("for (var $i" + n + " = 0; $i" + n + " < $a" + n + ".length; $i" + n + "++) {");
                _indent++;
                Line("var " + fe.Identifier.Text + " = $a" + n + "[$i" + n + "];");
                _indent--;
                Inner(fe.Statement);
                Line("}");
                break;
            case ForStatementSyntax fs:
                var init = fs.Declaration != null
                    ? "var " + string.Join(", ", fs.Declaration.Variables.Select(v => v.Identifier.Text + " = " + Expr(v.Initializer.Value)))
                    : string.Join(", ", fs.Initializers.Select(Expr));
                Line("for (" + init + "; " + (fs.Condition == null ? "" : Expr(fs.Condition)) + "; " + string.Join(", ", fs.Incrementors.Select(Expr)) + ") {");
                Inner(fs.Statement);
                Line("}");
                break;
            case WhileStatementSyntax ws: Line("while (" + Expr(ws.Condition) + ") {"); Inner(ws.Statement); Line("}"); break;
            case SwitchStatementSyntax ss:
                Line("switch (" + Expr(ss.Expression) + ") {");
                _indent++;
                foreach (var section in ss.Sections)
                {
                    foreach (var label in section.Labels)
                        Line(label is CaseSwitchLabelSyntax c ? "case " + Expr(c.Value) + ":" : "default:");
                    foreach (var x in section.Statements) Inner(x);
                }
                _indent--;
                Line("}");
                break;
            case BreakStatementSyntax: Line("break;"); break;
            case ContinueStatementSyntax: Line("continue;"); break;
            case ThrowStatementSyntax ts: Line("throw " + Expr(ts.Expression) + ";"); break;
            case EmptyStatementSyntax: break;
            case TryStatementSyntax ts:
                Line("try {");
                Inner(ts.Block);
                foreach (var c in ts.Catches)
                {
                    Line("} catch (" + (c.Declaration != null && c.Declaration.Identifier.Text != "" ? c.Declaration.Identifier.Text : "$e") + ") {");
                    Inner(c.Block);
                }
                if (ts.Finally != null) { Line("} finally {"); Inner(ts.Finally.Block); }
                Line("}");
                break;
            default: throw new UnsupportedException(s, "statement");
        }
    }

    string Expr(ExpressionSyntax e)
    {
        var cv = _model.GetConstantValue(e);
        if (cv.HasValue) return Const(cv.Value);
        switch (e)
        {
            case ParenthesizedExpressionSyntax p: return "(" + Expr(p.Expression) + ")";
            case CastExpressionSyntax c: return Expr(c.Expression);
            case ThisExpressionSyntax: return "this";
            case IdentifierNameSyntax: case GenericNameSyntax: return Name((SimpleNameSyntax)e);
            case MemberAccessExpressionSyntax m: return MemberAccess(m);
            case InvocationExpressionSyntax i: return Invoke(i);
            case ObjectCreationExpressionSyntax oc: return Create(oc);
            case ElementAccessExpressionSyntax ea: return Expr(ea.Expression) + "[" + string.Join(", ", ea.ArgumentList.Arguments.Select(a => Expr(a.Expression))) + "]";
            case AssignmentExpressionSyntax a: return Expr(a.Left) + " " + a.OperatorToken.Text + " " + Expr(a.Right);
            case BinaryExpressionSyntax b:
                var op = b.OperatorToken.Text;
                if ((op == "==" || op == "!=") && !IsNull(b.Left) && !IsNull(b.Right)) op += "=";
                if (op == "is" || op == "as") throw new UnsupportedException(e, "operator " + op);
                return Expr(b.Left) + " " + op + " " + Expr(b.Right);
            case PrefixUnaryExpressionSyntax pu: return pu.OperatorToken.Text + Expr(pu.Operand);
            case PostfixUnaryExpressionSyntax po: return Expr(po.Operand) + po.OperatorToken.Text;
            case ConditionalExpressionSyntax ce: return Expr(ce.Condition) + " ? " + Expr(ce.WhenTrue) + " : " + Expr(ce.WhenFalse);
            case AnonymousFunctionExpressionSyntax af:
                var type = (_model.GetTypeInfo(af).ConvertedType as INamedTypeSymbol)?.DelegateInvokeMethod;
                var ps = af is AnonymousMethodExpressionSyntax am ? am.ParameterList
                    : af is ParenthesizedLambdaExpressionSyntax pl ? pl.ParameterList : null;
                var names = af is SimpleLambdaExpressionSyntax sl ? sl.Parameter.Identifier.Text : null;
                var fn = Function(ps, af.Block, af.ExpressionBody, type != null && !type.ReturnsVoid, null, names);
                return _instance && UsesThis(af) ? "(" + fn + ").bind(this)" : fn;
            case ImplicitArrayCreationExpressionSyntax ia: return "[" + string.Join(", ", ia.Initializer.Expressions.Select(Expr)) + "]";
            default: throw new UnsupportedException(e, "expression");
        }
    }

    bool IsNull(ExpressionSyntax e) { var cv = _model.GetConstantValue(e); return cv.HasValue && cv.Value == null; }

    static string Const(object v)
    {
        switch (v)
        {
            case null: return "null";
            case bool b: return b ? "true" : "false";
            case string s: return Quote(s);
            case char c: return Quote(c.ToString());
            case double d: return d.ToString("R", CultureInfo.InvariantCulture);
            case float f: return f.ToString("R", CultureInfo.InvariantCulture);
            default: return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }

    static string Quote(string s)
    {
        var sb = new StringBuilder("\"");
        foreach (var ch in s)
        {
            switch (ch)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (ch < ' ' || ch == '\u2028' || ch == '\u2029') sb.Append("\\u" + ((int)ch).ToString("x4"));
                    else sb.Append(ch);
                    break;
            }
        }
        return sb.Append('"').ToString();
    }

    bool UsesThis(SyntaxNode node) => node.DescendantNodes().Any(n => n is ThisExpressionSyntax
        || n is SimpleNameSyntax sn && !(n.Parent is MemberAccessExpressionSyntax ma && ma.Name == n)
           && _model.GetSymbolInfo(sn).Symbol is ISymbol s && !s.IsStatic
           && (s.Kind == SymbolKind.Field || s.Kind == SymbolKind.Property || s.Kind == SymbolKind.Method || s.Kind == SymbolKind.Event));

    ISymbol Symbol(ExpressionSyntax e)
    {
        var info = _model.GetSymbolInfo(e);
        return info.Symbol ?? info.CandidateSymbols.FirstOrDefault();
    }

    string Name(SimpleNameSyntax n)
    {
        var s = Symbol(n);
        switch (s)
        {
            case ILocalSymbol: case IParameterSymbol: return n.Identifier.Text;
            case INamedTypeSymbol t: return TypeRef(t);
            case null: throw new UnsupportedException(n, "name");
        }
        var alias = Attr(s, "ScriptAlias");
        if (alias != null) return alias;
        var target = s.IsStatic ? TypeRef(s.ContainingType) : "this";
        return s is IMethodSymbol && !s.IsStatic ? target + "." + Member(s) + ".bind(this)" : target + "." + Member(s);
    }

    string MemberAccess(MemberAccessExpressionSyntax m)
    {
        if (m.Expression is TypeOfExpressionSyntax to && m.Name.Identifier.Text == "FullName")
            return Quote(_model.GetTypeInfo(to.Type).Type.ToDisplayString());
        var s = Symbol(m);
        if (s == null) throw new UnsupportedException(m, "member");
        if (s is INamedTypeSymbol t) return TypeRef(t);
        var alias = Attr(s, "ScriptAlias");
        if (alias != null) return alias;
        if (s.IsStatic) return TypeRef(s.ContainingType) + "." + Member(s);
        var target = Expr(m.Expression);
        if (s is IMethodSymbol) return target + "." + Member(s) + ".bind(" + target + ")";
        return target + "." + Member(s);
    }

    static bool IsLiteralMethod(IMethodSymbol m) => m.Name == "Literal" && m.ContainingType.Name == "Script" && m.ContainingNamespace.Name == "System";

    bool IsLiteral(ExpressionSyntax e) => e is InvocationExpressionSyntax i && Symbol(i) is IMethodSymbol m && IsLiteralMethod(m);

    string Literal(InvocationExpressionSyntax i)
    {
        var args = i.ArgumentList.Arguments;
        var format = _model.GetConstantValue(args[0].Expression);
        if (!format.HasValue) throw new UnsupportedException(i, "Script.Literal with a format that is not constant");
        var values = args.Skip(1).Select(a => Expr(a.Expression)).ToList();
        return Regex.Replace((string)format.Value, @"\{\{|\}\}|\{(\d+)\}",
            x => x.Value == "{{" ? "{" : x.Value == "}}" ? "}" : values[int.Parse(x.Groups[1].Value)]);
    }

    string Invoke(InvocationExpressionSyntax i)
    {
        var m = Symbol(i) as IMethodSymbol;
        if (m == null) throw new UnsupportedException(i, "call");
        if (IsLiteralMethod(m)) return "(" + Literal(i) + ")";
        var args = i.ArgumentList.Arguments.Select(a => Expr(a.Expression)).ToList();
        var callee = i.Expression is MemberAccessExpressionSyntax ma ? ma : null;
        if (m.MethodKind == MethodKind.DelegateInvoke)
            return (callee != null && callee.Name.Identifier.Text == "Invoke" ? Expr(callee.Expression) : Expr(i.Expression)) + "(" + string.Join(", ", args) + ")";
        string target = m.IsStatic ? null : callee != null ? Expr(callee.Expression) : "this";
        if (m.ReducedFrom != null)
        {
            args.Insert(0, target);
            return TypeRef(m.ContainingType) + "." + Member(m.ReducedFrom) + "(" + string.Join(", ", args) + ")";
        }
        if (Has(m, "ScriptSkip")) return m.IsStatic ? args[0] : target;
        var alias = Attr(m, "ScriptAlias");
        if (alias != null)
        {
            if (target != null) args.Insert(0, target);
            return alias + "(" + string.Join(", ", args) + ")";
        }
        return (m.IsStatic ? TypeRef(m.ContainingType) : target) + "." + Member(m) + "(" + string.Join(", ", args) + ")";
    }

    string Create(ObjectCreationExpressionSyntax oc)
    {
        var t = (INamedTypeSymbol)_model.GetTypeInfo(oc).Type;
        var args = oc.ArgumentList?.Arguments.Select(a => a.Expression).ToList() ?? new List<ExpressionSyntax>();
        if (oc.Initializer != null) throw new UnsupportedException(oc, "object initializer");
        if (t.TypeKind == TypeKind.Delegate) return Expr(args[0]);
        var name = TypeRef(t);
        if (name != "Object") return "new " + name + "(" + string.Join(", ", args.Select(Expr)) + ")";
        var pairs = new List<string>();
        for (int k = 0; k + 1 < args.Count; k += 2)
        {
            var key = _model.GetConstantValue(args[k]);
            if (!key.HasValue) throw new UnsupportedException(args[k], "a name that is not constant");
            pairs.Add(Quote((string)key.Value) + ": " + Expr(args[k + 1]));
        }
        return "{" + string.Join(", ", pairs) + "}";
    }

    bool Imported(ITypeSymbol t) =>
        Has(t, "Imported") || !t.DeclaringSyntaxReferences.Any(r => _src.Contains(r.SyntaxTree));

    string TypeRef(ITypeSymbol t)
    {
        var named = Attr(t, "ScriptName");
        if (named != null) return named;
        if (Imported(t) || Has(t, "IgnoreNamespace") || t.ContainingNamespace.IsGlobalNamespace) return t.Name;
        return t.ContainingNamespace.ToDisplayString() + "." + t.Name;
    }

    static bool Has(ISymbol s, string attr) => s.GetAttributes().Any(a => a.AttributeClass.Name == attr + "Attribute");

    static string Attr(ISymbol s, string attr) =>
        s.GetAttributes().Where(a => a.AttributeClass.Name == attr + "Attribute").Select(a => (string)a.ConstructorArguments[0].Value).FirstOrDefault();

    static string Member(ISymbol s) => Attr(s, "ScriptName") ?? Camel(s.Name);

    // Script#'s casing: the leading capitals go lower case, but the last of a run that starts a word.
    static string Camel(string name)
    {
        int n = 0;
        while (n < name.Length && char.IsUpper(name[n])) n++;
        if (n == 0) return name;
        if (n > 1 && n < name.Length) n--;
        return name.Substring(0, n).ToLowerInvariant() + name.Substring(n);
    }
}
