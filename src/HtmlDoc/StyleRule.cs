/*
 * Parses the text of a style attribute into its declarations, kept in order and found by name
 * without regard to case. Callers add or replace declarations, and ToString writes them back.
 */
using System.Collections.Generic;

namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    /// <summary>
    /// The declarations of a style attribute, "name: value; ...", in their order.
    /// </summary>
    internal class StyleRule
    {
        private StyleAttributeList _attributes = new StyleAttributeList();

        public StyleRule(string style)
        {
            // A null or empty style gives no declarations, and ToString then returns an empty
            // string.
            if (string.IsNullOrEmpty(style)) return;
            foreach (string declaration in style.Split(';'))
            {
                int i = declaration.IndexOf(':');
                // With i > 0, pieces without a colon or with an empty name are skipped. Because
                // overwrite is false, the first of two equal names wins: "color: red; COLOR: blue"
                // keeps red.
                if (i > 0) setAttribute(declaration.Substring(0, i).Trim(), declaration.Substring(i + 1).Trim(), false, true);
            }
        }

        public StyleAttributeList Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// Adds the declaration, or with overwrite replaces the value of an existing one.
        /// </summary>
        public void setAttribute(string name, string value, bool important, bool overwrite)
        {
            // The suffix is part of the stored value.
            if (important) value += " !important";
            StyleAttribute attr = _attributes.find(name);
            if (attr == null)
            {
                attr = new StyleAttribute();
                attr.name = name;
                attr.values = value;
                _attributes.Add(attr);
            }
            else if (overwrite)
            {
                // The stored name keeps its first spelling.
                attr.values = value;
            }
        }

        public override string ToString()
        {
            string result = string.Empty;
            foreach (StyleAttribute attr in _attributes)
            {
                // Two declarations give "color: red; width: 10px;".
                if (!string.IsNullOrEmpty(result)) result += " ";
                result += attr.name + ": " + attr.values + ";";
            }
            return result;
        }
    }

    internal class StyleAttribute
    {
        public string name;
        public string values;
    }

    internal class StyleAttributeList : List<StyleAttribute>
    {
        public StyleAttribute find(string name)
        {
            foreach (StyleAttribute attr in this)
            {
                if (attr.name.ToLower() == name.ToLower()) return attr;
            }
            return null;
        }
    }
}
