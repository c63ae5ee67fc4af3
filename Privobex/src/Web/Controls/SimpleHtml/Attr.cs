/*
 * Obsolete helpers, hidden from editor completion, each pairing one lowercase HTML attribute name
 * with a value as an ElementAttribute; Href("x") gives an attribute named "href" holding "x". The
 * value is passed on as an object and not converted here.
 */
using System;
using System.ComponentModel;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    [Obsolete]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class Attr
    {
        public static ElementAttribute Href(Object value)
        {
            return new ElementAttribute("href", value);
        }
        public static ElementAttribute Src(Object value)
        {
            return new ElementAttribute("src", value);
        }
        public static ElementAttribute Class(Object value)
        {
            return new ElementAttribute("class", value);
        }
        public static ElementAttribute Style(Object value)
        {
            return new ElementAttribute("style", value);
        }
        public static ElementAttribute Onclick(Object value)
        {
            return new ElementAttribute("onclick", value);
        }
        public static ElementAttribute Alt(Object value)
        {
            return new ElementAttribute("alt", value);
        }
        public static ElementAttribute Title(Object value)
        {
            return new ElementAttribute("title", value);
        }
        public static ElementAttribute Id(Object value)
        {
            return new ElementAttribute("id", value);
        }
        public static ElementAttribute Target(Object value)
        {
            return new ElementAttribute("target", value);
        }
    }
}
