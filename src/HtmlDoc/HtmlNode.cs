namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    /// <summary>
    /// Base of every node of the tree: tags, texts, comments, whitespace and attributes.
    /// </summary>
    public abstract class HtmlNode
    {
        protected HtmlNodeTypeEnum _nodeType;
        protected string _outerHtml;

        private HtmlNode _parent;
        private bool _wasInSource = true;

        public HtmlNode parent { get { return _parent; } set { _parent = value; } }

        /// <summary>
        /// False for the body that the parser makes up when the source has neither html nor body.
        /// </summary>
        public bool wasInSource { get { return _wasInSource; } set { _wasInSource = value; } }

        public string outerHtml
        {
            get { return getOuterHtml(); }
        }

        protected virtual string getOuterHtml()
        {
            return _outerHtml;
        }

        protected virtual string getInnerText()
        {
            return string.Empty;
        }

        public virtual HtmlNode FindFirstTextInNode(string textToFind, FindHtmlOptions options)
        {
            return null;
        }

        internal virtual void RemoveInvalidTags()
        {
        }

        internal virtual string getNodeValue(string nodeName)
        {
            return string.Empty;
        }

        protected abstract HtmlNode getNew();

        protected virtual HtmlNode getNewSimple(SimpleHtmlOptions options)
        {
            return getNew();
        }

        internal virtual HtmlNode Clone(bool asXhtmlStrict, HtmlDocument targetDoc, HtmlNode parentNode)
        {
            return copied(getNew(), parentNode);
        }

        internal virtual HtmlNode CloneSimple(HtmlDocument targetDoc, HtmlNode parentNode, SimpleHtmlOptions options)
        {
            return copied(getNewSimple(options), parentNode);
        }

        internal virtual HtmlNode CopyFirst(HtmlDocument targetDoc, HtmlNode parentNode, CopyFirstContext context)
        {
            return copied(getNew(), parentNode);
        }

        private HtmlNode copied(HtmlNode result, HtmlNode parentNode)
        {
            result.parent = parentNode;
            result.wasInSource = wasInSource;
            return result;
        }

        /// <summary>
        /// Depth of the node in its tree: 0 for the root.
        /// </summary>
        internal int getNesting()
        {
            int nesting = 0;
            for (HtmlNode node = parent; node != null; node = node.parent) nesting++;
            return nesting;
        }

        internal void addNodesByXPath(XPath xPath, HtmlNodeList list)
        {
            addNodesByXPath(xPath, list, true);
        }

        /// <summary>
        /// Matches this node against the first step of the path and its descendants against the
        /// rest. With matchStep false the first step is taken as matched, as for ".".
        /// </summary>
        internal void addNodesByXPath(XPath xPath, HtmlNodeList list, bool matchStep)
        {
            HtmlTag tag = this as HtmlTag;
            if (tag == null || xPath.Count == 0) return;
            bool matched = !matchStep;
            foreach (XPathNode step in xPath[0])
            {
                if (!matched && step.name.ToLower() == tag.name.ToLower()) matched = step.conditions.match(this);
            }
            if (!matched) return;

            if (xPath.Count == 1) list.Add(this);
            else tag.addSubNodesByXPath(xPath.getTail(1), list);
        }

        /// <summary>
        /// Encodes &amp;, &lt; and &gt;, and with quotes also the double quote.
        /// </summary>
        protected static string encodeEntities(string value, bool quotes)
        {
            if (string.IsNullOrEmpty(value)) return value;
            string result = value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
            if (quotes) result = result.Replace("\"", "&quot;");
            return result;
        }
    }

    public abstract class HtmlTagNode : HtmlNode
    {
    }
}
