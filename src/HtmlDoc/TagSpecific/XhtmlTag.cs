using Quaretix.InShop.Modules.HtmlParser.Parser;

namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc.TagSpecific
{
    /// <summary>
    /// The rules that turn a cloned tag into XHTML 1.0 Strict. They read attributes by lower-case
    /// key, as a strict clone of the attributes holds them.
    /// </summary>
    internal static class XhtmlTag
    {
        // old tag, its replacement, the style that carries its formatting
        private static string[][] oldFormattingTags = new string[][] {
            new string[] { "b", "strong", "", "" },
            new string[] { "i", "em", "", "" },
            new string[] { "u", "span", "text-decoration", "underline" },
            new string[] { "s", "span", "text-decoration", "line-through" },
            new string[] { "strike", "span", "text-decoration", "line-through" },
            new string[] { "font", "span", "", "" },
            new string[] { "center", "div", "text-align", "center" },
        };

        private static string[] fontSizes = new string[] { "x-small", "small", "medium", "large", "x-large", "xx-large", "xxx-large" };

        // attribute, the tags that may not carry it in XHTML 1.0 Strict, the style that takes it over
        private static string[][] invalidAttributes = new string[][] {
            new string[] { "align", "caption div h1 h2 h3 h4 h5 h6 hr legend p table", "text-align" },
            new string[] { "align", "applet iframe img input object", "" },
            new string[] { "bgcolor", "body table td th tr", "background-color" },
            new string[] { "background", "body table td th tr", "" },
            new string[] { "border", "img object", "border-width" },
            new string[] { "width", "applet hr pre td th", "width" },
            new string[] { "height", "applet td th", "height" },
            new string[] { "hspace", "img object", "" },
            new string[] { "vspace", "img object", "" },
            new string[] { "clear", "br", "clear" },
            new string[] { "nowrap", "td th", "" },
            new string[] { "noshade", "hr", "" },
            new string[] { "compact", "dir dl menu ol ul", "" },
            new string[] { "name", "form img", "" },
            new string[] { "target", "a area base form link", "" },
            new string[] { "language", "script", "" },
            new string[] { "type", "li ol ul", "" },
            new string[] { "start", "ol", "" },
            new string[] { "value", "li", "" },
            new string[] { "text", "body", "color" },
            new string[] { "link", "body", "" },
            new string[] { "vlink", "body", "" },
            new string[] { "alink", "body", "" },
            new string[] { "color", "basefont font", "color" },
            new string[] { "face", "basefont font", "font-family" },
            new string[] { "size", "basefont font", "" },
        };

        /// <summary>
        /// b and i become strong and em; u, s, strike, font and center become span or div with
        /// their formatting as inline style.
        /// </summary>
        internal static void ReplaceOldFormattingTags(HtmlTag tag)
        {
            string name = tag.name.ToLower();
            foreach (string[] item in oldFormattingTags)
            {
                if (item[0] != name) continue;
                rename(tag, item[1]);
                if (!string.IsNullOrEmpty(item[2])) tag.addToInlineStyle(item[2], item[3], false);
            }
            if (name != "font") return;

            moveToStyle(tag, "color", "color", true);
            moveToStyle(tag, "face", "font-family", true);
            string size = tag.getAttribute("size");
            RemoveAttribute(tag, "size");
            int n;
            if (!int.TryParse(size, out n)) return;
            // "+1" and "-1" are relative to the default size 3
            if (size.StartsWith("+") || size.StartsWith("-")) n += 3;
            if (n < 1) n = 1;
            if (n > 7) n = 7;
            tag.addToInlineStyle("font-size", fontSizes[n - 1], false);
        }

        /// <summary>
        /// A span whose style only makes it bold or italic becomes strong or em.
        /// </summary>
        internal static void ReplaceSpanFormatting(HtmlTag tag)
        {
            if (tag.name.ToLower() != "span") return;
            StyleRule rule = new StyleRule(tag.getAttribute("style"));
            if (rule.Attributes.Count != 1) return;
            string property = rule.Attributes[0].name.ToLower() + ": " + rule.Attributes[0].values.ToLower();
            if (property == "font-weight: bold") rename(tag, "strong");
            else if (property == "font-style: italic") rename(tag, "em");
            else return;
            RemoveAttribute(tag, "style");
        }

        internal static void RemoveBorder(HtmlTag tag, bool useInlineStyles)
        {
            moveToStyle(tag, "border", "border-width", useInlineStyles);
        }

        internal static void RemoveAttribute(HtmlTag tag, string attrName)
        {
            tag.attributes.Remove(attrName);
        }

        internal static void RemoveAlign(HtmlTag tag, bool useInlineStyles)
        {
            moveToStyle(tag, "align", "text-align", useInlineStyles);
        }

        /// <summary>
        /// Width and height in pixels in the style become width and height attributes.
        /// </summary>
        internal static void SetWidthHeightAttributesByStyle(HtmlTag tag)
        {
            foreach (string attrName in new string[] { "width", "height" })
            {
                string value = HtmlTag.getStyleAttribute(tag.getAttribute("style"), attrName);
                if (value.EndsWith("px")) tag.setAttribute(attrName, value.Substring(0, value.Length - 2).Trim());
            }
        }

        /// <summary>
        /// Drops the presentational attributes that XHTML 1.0 Strict does not have for the tag;
        /// with inline styles those that have a style equivalent move there. Unnamed attributes
        /// are parsed only for declarations, whose attributes stay as they are.
        /// </summary>
        internal static void RemoveInvalidAttributes(HtmlTag tag, bool useInlineStyles)
        {
            if (tag.TagDef == null || tag.TagDef.isDoctype) return;
            string tagName = tag.name.ToLower();
            foreach (string[] item in invalidAttributes)
            {
                if (Functions.IndexInArray(item[1].Split(' '), tagName) >= 0) moveToStyle(tag, item[0], item[2], useInlineStyles);
            }
        }

        private static void rename(HtmlTag tag, string name)
        {
            tag.name = name;
            tag.TagDef = tag.ownerDocument.getTagDefByName(name);
        }

        /// <summary>
        /// Removes the attribute; with inline styles its value goes into the style, numbers as
        /// pixels. An existing style declaration is kept.
        /// </summary>
        private static void moveToStyle(HtmlTag tag, string attrName, string styleName, bool useInlineStyles)
        {
            if (!tag.hasAttribute(attrName)) return;
            string value = tag.getAttribute(attrName);
            RemoveAttribute(tag, attrName);
            if (!useInlineStyles || string.IsNullOrEmpty(styleName) || string.IsNullOrEmpty(value)) return;
            int number;
            if (int.TryParse(value, out number)) value += "px";
            tag.addToInlineStyle(styleName, value, false);
        }
    }
}
