// Stand-in for Script#'s script runtime: the helpers that the surface's [ScriptAlias]es name.
var ss = {
    format: function (format) {
        var args = arguments;
        return format.replace(/\{(\d+)\}/g, function (m, n) { var v = args[+n + 1]; return v == null ? '' : String(v); });
    },
    isNullOrEmpty: function (s) { return s == null || s.length === 0; },
    isValue: function (o) { return o != null; },
    getField: function (o, name) { return o[name]; },
    hasField: function (o, name) { return o != null && name in o; }
};
