/*
 * Evaluates the Lib script once the site is ready. The script adds filterClasses to strings and
 * adds selector, idPath and identifier to jQuery objects; Jlect exposes selector to C#, and
 * DropTarget uses it for selectTo.
 */
using jQueryApi;
using System;
using PnxCommon;
using System.Html;
using System.Runtime.CompilerServices;

namespace ZendeNex
{
    public static class Selectors
    {
        /// <summary>
        /// selector starts at the element, or at its enclosing a or button, and climbs toward body.
        /// Each level becomes one step built from the id or the tag, the input type, and classes
        /// that do not match classFilter (ui-* by default). An :eq index is added when siblings
        /// match the same step. The climb stops early at an id found once in the page, and the
        /// steps are joined with "&gt;".
        /// </summary>
        private const string Lib = "function jQFrames(e,t){return jQuery(e,t)}String.prototype.filterClasses=function(e){var t=jQuery.trim(this).replace(/\\s+/g,\" \").split(\" \"),n=\"\",r=e||/^(ui-[-a-z]+)$/;for(var i=0;i<t.length;i++){if(!t[i]||r.test(t[i]))continue;n+=\".\"+t[i]}return n};jQuery.fn.extend({actualElement:function(){var e=this,t;while(e&&e.length>0){t=e[0].tagName;if(!t)break;if(/^(a|button)$/i.test(t))return e;e=e.parent()}if(this.is(\"object\")&&this.children(\"embed\").length>0)return this.children(\"embed\").first();return this},selector:function(e){e=e||{};var t=[],n=jQFrames(this,e.bind).actualElement(),r=\"\",i,s,o,u,a,f,l,c;while(n&&n.length>0){i=n[0].tagName.toLowerCase();s=n.attr(\"id\");o=(n.attr(\"class\")||\"\").filterClasses(e.classFilter);f=i==\"input\"?n.attr(\"type\"):\"\";l=!t.length&&n.is(\"a,h1,h2,h3,h4,span,p,th,td\")?jQuery.trim(n.text()):\"\";c=n.is(\"a\")?jQuery.trim(n.attr(\"href\")):\"\";if(/^javascript:/i.test(c))c=\"\";a=null;if(s)r+=\"#\"+s;else{r+=i;if(f)r+=\"[type=\"+f+\"]\"}if(c&&e.href)r+='[href=\"'+c+'\"]';if(o)r+=o;if(l&&e.text)r+=\":hastext(\"+l.replace(/\"/g,'\\\\\"')+\")\";u=n.parent().children(r);if(u.length>1)u.each(function(e){if(this===n[0]){a=e;return false}return true});if(a!==null)r+=\":eq(\"+a+\")\";t.push(r);r=\"\";if(i==\"body\")break;n=n.parent();if(s&&jQFrames(i+\"[id=\"+s+\"]\").length==1)break;if(!n.length||!n[0].tagName||n[0].tagName.toLowerCase()==\"body\")break}if(t.length&&t[t.length-1].substr(0,1)!=\"#\"&&!n.is(\"body\"))t.push(\"body\");t.reverse();var h=e.parent?t.length-1:t.length;for(var p=0;p<h;p++){if(r)r+=\">\";r+=t[p]}return r},idPath:function(){var e=this,t=\"\";while(e.length&&!e[0].id){e=e.parent();t+=\">\"}if(e.length&&e[0].id)return\"#\"+e[0].id+(t||\":\");return\"\"},identifier:function(e){var t=jQFrames(this,(e||{}).bind).actualElement(),n=\"\";if(t.length){var r=t.idPath(),i=(t.val()||\"\").trim(),s=t.attr(\"placeholder\");if(r)n+=r;n+=t[0].tagName.toUpperCase();if(t.is(\"img\"))n+=\"[\"+t[0].src.pathEnd()+\"]\";if(i||s)n+=\"[\"+(i.partial(18)||s.partial(18))+\"]\"}return n}});";

        static Selectors() {
            NsbSite.Ready(delegate() { Script.Eval(Lib); });
        }
    }
    [Imported]
    public sealed class Jlect : jQueryObject
    {
        /// <summary>
        /// With no options, the script treats the options as an empty object.
        /// </summary>
        [AlternateSignature]
        extern public String Selector();
        public string Selector(Dictionary options) { return null; }
    }
}
