using System.Collections.Generic;
using System.Text;

namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    /// <summary>
    /// A parsed document: the nodes before the html tag, the tree from the html (or body) tag,
    /// and what writing and copying it needs.
    /// </summary>
    public class HtmlDocument
    {
        private Dictionary<string, HtmlTag> _ids = new Dictionary<string, HtmlTag>();

        public Encoding encoding { get; set; }
        public HtmlNodeList TopLevelNodes { get; set; }
        public HtmlNode rootNode { get; set; }
        public TagDefsTable TagDefs { get; set; }
        public XhtmlOptions XhtmlOptions { get; set; }
        public bool XhtmlStrict { get; set; }
        public bool IsSimpleHtml { get; private set; }
        public bool areDuplicatesId { get; private set; }

        /// <summary>
        /// A simple document's body holds only p and br tags without attributes.
        /// </summary>
        public void CheckSimpleHtmlDocument()
        {
            HtmlTag body = GetBodyTag();
            IsSimpleHtml = body != null && body.ExistOnlySimpleTags();
        }

        public HtmlTag GetBodyTag()
        {
            HtmlTag root = rootNode as HtmlTag;
            if (root == null) return null;
            return root.SelectFirstTag("body");
        }

        internal void AddId(string id, HtmlTag tag)
        {
            if (_ids.ContainsKey(id)) areDuplicatesId = true;
            else _ids.Add(id, tag);
        }

        internal HtmlTag getTagById(string id)
        {
            HtmlTag tag;
            _ids.TryGetValue(id, out tag);
            return tag;
        }

        internal TagDef getTagDefByName(string name)
        {
            if (TagDefs != null && TagDefs.ContainsKey(name.ToLower())) return TagDefs[name.ToLower()];
            // A name without a definition gets an unknown one, as the parser gives it.
            TagDef tagDef = new TagDef();
            tagDef.name = name.ToLower();
            return tagDef;
        }

        /// <summary>
        /// Writes the top-level nodes, then the root: whole with enclosingTags, else only its
        /// children.
        /// </summary>
        public string getOuterHtml(bool enclosingTags)
        {
            string result = string.Empty;
            if (TopLevelNodes != null)
            {
                foreach (HtmlNode node in TopLevelNodes) result += node.outerHtml;
            }
            HtmlTag root = rootNode as HtmlTag;
            if (root != null)
            {
                if (enclosingTags) result += root.outerHtml;
                else result += root.innerHtml;
            }
            return result;
        }

        /// <summary>
        /// A deep copy; with asXhtmlStrict its tags follow the XhtmlOptions and it is written as
        /// XHTML.
        /// </summary>
        public HtmlDocument Clone(bool asXhtmlStrict)
        {
            HtmlDocument doc = newDocument(asXhtmlStrict);
            if (TopLevelNodes != null) doc.TopLevelNodes = TopLevelNodes.Clone(asXhtmlStrict, doc, null);
            if (rootNode != null) doc.rootNode = rootNode.Clone(asXhtmlStrict, doc, null);
            return doc;
        }

        /// <summary>
        /// A simplified copy: allowed tags keep their allowed attributes, forbidden tags go with
        /// their content, other tags leave their children in their place.
        /// </summary>
        public HtmlDocument CloneSimple(SimpleHtmlOptions options)
        {
            HtmlDocument doc = newDocument(true);
            if (rootNode != null) doc.rootNode = rootNode.CloneSimple(doc, null, options);
            return doc;
        }

        /// <summary>
        /// A copy of the beginning of the document: the first length characters of text with the
        /// markup around them, the text at the limit cut, nothing after it.
        /// </summary>
        public HtmlDocument CopyFirst(int length)
        {
            HtmlDocument doc = newDocument(XhtmlStrict);
            CopyFirstContext context = new CopyFirstContext();
            context.remainingLength = length;
            if (TopLevelNodes != null) doc.TopLevelNodes = TopLevelNodes.Clone(XhtmlStrict, doc, null);
            if (rootNode != null) doc.rootNode = rootNode.CopyFirst(doc, null, context);
            return doc;
        }

        /// <summary>
        /// Removes stray closing tags and empty headings.
        /// </summary>
        public void RemoveInvalidTags()
        {
            if (rootNode != null) rootNode.RemoveInvalidTags();
        }

        /// <summary>
        /// The names of the tags used; a body that the parser made up is not among them.
        /// </summary>
        public HashSet<string> GetTagNames()
        {
            HashSet<string> names = new HashSet<string>();
            HtmlTag root = rootNode as HtmlTag;
            if (root != null)
            {
                if (root.wasInSource) names.Add(root.name);
                root.FillTagNames(names);
            }
            return names;
        }

        private HtmlDocument newDocument(bool xhtmlStrict)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.XhtmlStrict = xhtmlStrict;
            doc.XhtmlOptions = XhtmlOptions ?? new XhtmlOptions();
            doc.encoding = encoding;
            doc.TagDefs = TagDefs;
            return doc;
        }
    }
}
