using System.Collections.Generic;
using System.Xml;

namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    /// <summary>
    /// The definition of a tag, read from a tag element of HtmlTags.xml.
    /// </summary>
    public class TagDef
    {
        public string name;
        public HtmlTagTypeEnum type = HtmlTagTypeEnum.UNKNOWN;
        public bool isDoctype;
        public bool isUnpair;
        public bool emptyAttributesAllowed;

        // The tags whose opening closes this one implicitly, as named in the file and as resolved
        // by TagDefsTable.resolveGrouping().
        internal string[] closedByNames = new string[0];
        internal List<TagDef> closedBy = new List<TagDef>();

        /// <summary>
        /// A definition with no name: a tag that has it is not written, only its children.
        /// </summary>
        public TagDef EmptyTag
        {
            get { return new TagDef(); }
        }

        public void load(XmlNode node)
        {
            name = node.Attributes["name"].Value;
            isUnpair = getFlag(node, "unpair");
            isDoctype = getFlag(node, "doctype");
            emptyAttributesAllowed = getFlag(node, "emptyAttributes");
            if (node.Attributes["closedBy"] != null) closedByNames = node.Attributes["closedBy"].Value.Split(' ');
        }

        private static bool getFlag(XmlNode node, string attrName)
        {
            XmlAttribute attr = node.Attributes[attrName];
            return attr != null && attr.Value == "true";
        }
    }

    /// <summary>
    /// The tag definitions by lower-case name.
    /// </summary>
    public class TagDefsTable : Dictionary<string, TagDef>
    {
        public void Add(TagDef def)
        {
            this[def.name] = def;
        }

        /// <summary>
        /// Resolves the names of the tags that close each tag to their definitions, once all
        /// sections are loaded.
        /// </summary>
        public void resolveGrouping()
        {
            foreach (TagDef def in Values)
            {
                foreach (string closerName in def.closedByNames)
                {
                    if (ContainsKey(closerName)) def.closedBy.Add(this[closerName]);
                }
            }
        }

        public TagDef getBody()
        {
            return this["body"];
        }
    }
}
