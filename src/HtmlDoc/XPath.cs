using System.Collections.Generic;

namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    /// <summary>
    /// A path for HtmlTag.SelectNodes: steps split by '/', a leading '/' for a path from the
    /// document's root, '.' for the current node, '@name' for an attribute, 'a|b' for either
    /// name, and the conditions [@attr='v'], [child='v'], [.='v'] and [n].
    /// </summary>
    internal class XPath
    {
        private List<XPathItem> _items = new List<XPathItem>();

        // The value of the last [@id='...'] condition of an absolute path.
        public string lastId;
        public bool isRelative = true;

        public XPath(string xpath)
        {
            isRelative = !xpath.StartsWith("/");
            foreach (string step in split(xpath, '/'))
            {
                XPathItem item = new XPathItem(step);
                _items.Add(item);
                if (isRelative) continue;
                foreach (XPathNode node in item)
                {
                    foreach (XPathCondition condition in node.conditions)
                    {
                        if (condition.name == "@id") lastId = condition.value;
                    }
                }
            }
        }

        private XPath()
        {
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public XPathItem this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// The path from the step at index on.
        /// </summary>
        public XPath getTail(int index)
        {
            XPath result = new XPath();
            for (int i = index; i < _items.Count; i++) result._items.Add(_items[i]);
            return result;
        }

        /// <summary>
        /// Splits at the separator outside brackets and quotes; empty parts are left out.
        /// </summary>
        internal static List<string> split(string text, char separator)
        {
            List<string> parts = new List<string>();
            string part = string.Empty;
            int depth = 0;
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == separator && depth == 0)
                {
                    if (part.Trim().Length > 0) parts.Add(part.Trim());
                    part = string.Empty;
                    continue;
                }
                part += c;
            }
            if (part.Trim().Length > 0) parts.Add(part.Trim());
            return parts;
        }
    }

    /// <summary>
    /// One step of a path: the names that it accepts.
    /// </summary>
    internal class XPathItem : List<XPathNode>
    {
        public XPathItem(string step)
        {
            foreach (string alternative in XPath.split(step, '|')) Add(new XPathNode(alternative));
        }

        public bool IsCurrent()
        {
            return Count == 1 && this[0].name == ".";
        }
    }

    internal class XPathNode
    {
        public string name;
        public XPathConditionList conditions = new XPathConditionList();

        public XPathNode(string text)
        {
            int start = text.IndexOf('[');
            name = start < 0 ? text : text.Substring(0, start).Trim();
            while (start >= 0)
            {
                int end = text.IndexOf(']', start);
                if (end < 0) end = text.Length;
                conditions.Add(new XPathCondition(text.Substring(start + 1, end - start - 1)));
                start = end < text.Length ? text.IndexOf('[', end) : -1;
            }
        }
    }

    /// <summary>
    /// A condition: a node value to compare, or a 1-based position among same-named siblings.
    /// </summary>
    internal class XPathCondition
    {
        public string name;
        public string value;
        public int position;

        public XPathCondition(string text)
        {
            int i = text.IndexOf('=');
            if (i < 0)
            {
                int.TryParse(text.Trim(), out position);
                return;
            }
            name = text.Substring(0, i).Trim();
            value = text.Substring(i + 1).Trim().Trim('\'', '"');
        }
    }

    internal class XPathConditionList : List<XPathCondition>
    {
        public bool match(HtmlNode node)
        {
            foreach (XPathCondition condition in this)
            {
                if (condition.name == null)
                {
                    HtmlTag tag = node as HtmlTag;
                    if (tag == null || tag.indexInParent + 1 != condition.position) return false;
                }
                else if (node.getNodeValue(condition.name) != condition.value) return false;
            }
            return true;
        }
    }
}
