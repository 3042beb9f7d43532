using System.Collections.Generic;
using Quaretix.InShop.Modules.HtmlParser.Parser;

namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    /// <summary>
    /// The attributes of a tag in source order, keyed by name as written (value-less and unnamed
    /// ones by their position).
    /// </summary>
    public class AttributeList : OrderedDictionary<string, Attribute>
    {
        /// <summary>
        /// With asXhtmlStrict the copies are keyed by their lower-cased names, so the XHTML rules
        /// find ALIGN=center under "align"; the names themselves keep their case.
        /// </summary>
        internal AttributeList Clone(bool asXhtmlStrict)
        {
            AttributeList result = new AttributeList();
            foreach (KeyValuePair<string, Attribute> item in this)
            {
                string key = item.Key;
                if (asXhtmlStrict && !string.IsNullOrEmpty(item.Value.name)) key = item.Value.name.ToLower();
                result[key] = (Attribute)item.Value.Clone(asXhtmlStrict, null, null);
            }
            return result;
        }

        /// <summary>
        /// Copies only the attributes that the options allow for the tag, keyed by lower-cased name.
        /// </summary>
        internal AttributeList CloneSimple(string tagName, SimpleHtmlOptions options)
        {
            AttributeList result = new AttributeList();
            string[] allowed;
            if (!options.AllowedTags.TryGetValue(tagName.ToLower(), out allowed) || allowed == null) return result;
            foreach (Attribute attr in Values)
            {
                if (!string.IsNullOrEmpty(attr.name) && Functions.IndexInArray(allowed, attr.name.ToLower()) >= 0)
                    result[attr.name.ToLower()] = (Attribute)attr.Clone(true, null, null);
            }
            return result;
        }
    }

    public class HtmlNodeList : List<HtmlNode>
    {
        internal HtmlNodeList Clone(bool asXhtmlStrict, HtmlDocument targetDoc, HtmlNode parentNode)
        {
            HtmlNodeList result = new HtmlNodeList();
            foreach (HtmlNode node in this)
            {
                result.Add(node.Clone(asXhtmlStrict, targetDoc, parentNode));
            }
            return result;
        }

        /// <summary>
        /// Nodes that the options drop come back as null and are left out.
        /// </summary>
        internal HtmlNodeList CloneSimple(HtmlDocument targetDoc, HtmlNode parentNode, SimpleHtmlOptions options)
        {
            HtmlNodeList result = new HtmlNodeList();
            foreach (HtmlNode node in this)
            {
                HtmlNode clone = node.CloneSimple(targetDoc, parentNode, options);
                if (clone != null) result.Add(clone);
            }
            return result;
        }

        /// <summary>
        /// Copies nodes until the context has no text length left.
        /// </summary>
        internal HtmlNodeList CopyFirst(HtmlDocument targetDoc, HtmlNode parentNode, CopyFirstContext context)
        {
            HtmlNodeList result = new HtmlNodeList();
            foreach (HtmlNode node in this)
            {
                if (context.remainingLength <= 0) break;
                result.Add(node.CopyFirst(targetDoc, parentNode, context));
            }
            return result;
        }
    }

    public class HtmlTagList : List<HtmlTag>
    {
    }
}
