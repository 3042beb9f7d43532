/*
 * Represents one element of a parsed HTML tree: its name, attribute list, child nodes and closing
 * state, plus a tag definition that is looked up lazily through the owner document. Text and
 * markup are rebuilt on demand: getOuterHtml writes the tag and recurses through getInnerHtml into
 * each child's outerHtml, while getInnerText and GetFormatedText collect text only. Clone,
 * CloneSimple and CopyFirst copy a subtree into a target document and apply that document's XHTML
 * options to each copied tag before its children are copied. parseAttributes fills the attribute
 * list from source text, and the query methods walk the tree by name, attribute or XPath.
 * indexInParent caches a tag's position in its parent's child list, and the insert and remove
 * methods shift it as the list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quaretix.InShop.Modules.HtmlParser.Parser;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc.TagSpecific;

namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    public class HtmlTag : HtmlTagNode
    {
		/// <summary>
		/// Created by both constructors, so it is non-null on a new tag; Clone, CloneSimple and
		/// CopyFirst replace it with a copied list.
		/// </summary>
		HtmlNodeList _childNodes;
		string _name;
		HtmlTagTypeEnum _type;
		/// <summary>
		/// Position of this tag in the parent's child list, with text nodes counted. InsertChildTag
		/// uses it as a fast lookup and falls back to a search when the slot holds another node.
		/// </summary>
		int _indexInParent = 0;
		HtmlDocument _ownerDoc;
        /// <summary>
        /// Records how the tag was closed in the source; getOuterHtml uses it to decide between
        /// "&lt;/x&gt;", " /&gt;" or nothing, and UNOPENED marks a stray closing tag with no
        /// opening tag.
        /// </summary>
        internal ClosingEnum closing { get { return _closing; } set { _closing = value; } }
        ClosingEnum _closing = ClosingEnum.NORMAL_CLOSED;
        /// <summary>
        /// Read through the TagDef property, which resolves it on first use; isUnpair reads the
        /// field directly.
        /// </summary>
        TagDef tagDef;

        AttributeList _attributes=new AttributeList();


		/// <summary>
		/// Used by getNew and getNewSimple; the clone methods set the name, definition and node
		/// type on the blank tag afterwards.
		/// </summary>
		public HtmlTag():base()
		{
			_childNodes = new HtmlNodeList();
		}

		/// <summary>
		/// The name is stored as given; the definition is resolved from it once the tag has an
		/// owner document.
		/// </summary>
		public HtmlTag(string name, HtmlTagTypeEnum type):base()
		{
			_name = name;
			_type = type;
			_childNodes = new HtmlNodeList();
            _nodeType = HtmlNodeTypeEnum.TAG; 
            assignTagDef();
		}


        /// <summary>
        /// Comes from the resolved definition, not from the type passed to the constructor; a name
        /// the document does not know gives UNKNOWN.
        /// </summary>
        public HtmlTagTypeEnum TagType
        {
            get
            {
                if (this.TagDef != null) return this.TagDef.type;
    			else return HtmlTagTypeEnum.UNKNOWN;
            }
        }

		public string name
		{
			get { return _name; }
			set { _name = value; }
		}


        /// <summary>
        /// The setter swaps null for an empty list, so the stored list is never null after a set.
        /// </summary>
        public AttributeList attributes
        {
			get { return _attributes; }
            set
            {
                if (value == null) _attributes = new AttributeList();
                else _attributes = value;
            }
        }

        public HtmlNodeList ChildNodes
        {
            get { return _childNodes; }
        }

        public HtmlDocument ownerDocument
        {
            get { return _ownerDoc; }
            set { _ownerDoc = value; }
        }

		public string innerText 
		{
			get 
			{
				return getInnerText();
			}
		}

		public string innerHtml 
		{
			get 
			{
				return getInnerHtml();
			}
		}

		public int indexInParent { get {return _indexInParent; } set { _indexInParent=value; } }


        /// <summary>
        /// Depth-first search in document order: the base call tests this node first, then each
        /// child subtree is searched and the first hit is returned. Script tags and remark nodes
        /// are skipped unless the options allow them.
        /// </summary>
        public override HtmlNode FindFirstTextInNode(string textToFind, FindHtmlOptions options)
        {
            HtmlNode res = base.FindFirstTextInNode(textToFind, options);
            if (res == null)
            {
                foreach (HtmlNode child in ChildNodes)
                {
                    if (child is HtmlTag)
                    {
                        HtmlTag tag = child as HtmlTag;
                        if (!options.SearchInScript && (tag.name == "script")) continue;
                    }
                    if (!options.SearchInRemark && (child is HtmlRemark)) continue;
                    res = child.FindFirstTextInNode(textToFind, options);
                    if (res != null) return res;
                }
            }
            return res;
        }

		/// <summary>
		/// Visible text only: style and script contents give nothing. After a PARAGRAPH or BOX
		/// child, the next text child gets one leading space, e.g. "a&lt;p&gt;b&lt;/p&gt;c" gives
		/// "ab" and then "ab c". Inline children add their own inner text directly, with no space.
		/// </summary>
		protected override string getInnerText()
		{
			if ((name == "style") || (name=="script")) return string.Empty; 

			string txt=string.Empty;
			bool paragraph=false;
			foreach(HtmlNode node in ChildNodes)
			{
				// Comments are not visible text either.
				if (node is HtmlText && !(node is HtmlRemark))
				{
					// The space is added only when text has already been collected, so a paragraph
					// at the start adds no leading space.
					if (!string.IsNullOrEmpty(txt) & paragraph) txt+=" ";
					txt+=(node as HtmlText).value;
					paragraph=false;
				}
				else
				if (node is HtmlTag)
				{
					HtmlTag tag=(HtmlTag)node;
					if (tag.TagType==HtmlTagTypeEnum.PARAGRAPH || tag.TagType==HtmlTagTypeEnum.BOX) paragraph=true;
					txt+=tag.innerText;
				}
			}
			return txt;
		}

        /// <summary>
        /// Walks the children from last to first so RemoveAt does not shift the entries not yet
        /// visited. Stray closing tags are dropped, and so are empty paired PARAGRAPH tags whose
        /// name starts with "h", e.g. an empty "&lt;h2&gt;&lt;/h2&gt;". A removed tag's own
        /// children are not visited, and every other child tag is cleaned recursively.
        /// </summary>
        internal override void RemoveInvalidTags()
        {
            bool modified = false;
            for (int i = _childNodes.Count - 1; i >= 0; i--)
            {
                HtmlNode node = _childNodes[i];
                if (node is HtmlTag)
                {
                    HtmlTag child = node as HtmlTag;
					if (child._closing == ClosingEnum.UNOPENED)
					{
						_childNodes.RemoveAt(i);
						modified = true;
					}
					else
					if (!child.isUnpair() && child.TagDef.type==HtmlTagTypeEnum.PARAGRAPH && !child.hasChildren() && child.name.StartsWith("h"))
					{
						_childNodes.RemoveAt(i);
						modified = true;
					}
					else
						node.RemoveInvalidTags();
                }
            }
			// Removals leave stale positions, so each remaining child tag gets its index in the
			// full list, text nodes included. E.g. after removing entry 1 of [tag, tag, text,
			// tag], the last tag moves from 3 to 2.
			if (modified)
			{
				for (int i = 0; i < _childNodes.Count ; i++)
				{
					HtmlNode node = _childNodes[i];
					if (node is HtmlTag)
					{
						HtmlTag child = node as HtmlTag;
						child._indexInParent = i;
					}
				}
			}
        }

        /// <summary>
        /// Concatenates text values and starts every child tag's text on a new line, e.g.
        /// "&lt;div&gt;a&lt;b&gt;x&lt;/b&gt;c&lt;/div&gt;" gives "a\r\nxc". Unlike getInnerText,
        /// script and style contents are included.
        /// </summary>
        public string GetFormatedText()
        {
            string res=string.Empty;
            foreach (HtmlNode child in ChildNodes)
            {
                if (child is HtmlText)
                {
                    res+=(child as HtmlText).value;
                }
                if (child is HtmlTag)
                {
                    res+="\r\n";
                    res+= (child as HtmlTag).GetFormatedText();
                }
            }
            return res;
        }

		private bool hasChildren()
		{
			if (ChildNodes==null || ChildNodes.Count==0) return false; else return true;
		}


        /// <summary>
        /// Returns a blank tag; Clone fills in name, definition, attributes and children after
        /// base.Clone returns.
        /// </summary>
        protected override HtmlNode getNew()
        {
            HtmlTag res = new HtmlTag();
            return res;
        }

        protected override HtmlNode getNewSimple(SimpleHtmlOptions options)
        {
            HtmlTag res = new HtmlTag();
            return res;
        }

        /// <summary>
        /// Checks src, href and action in that order and stops at the first one with a value,
        /// whether or not it matched. The prefix test ignores case; e.g. a BaseDomain of 12
        /// characters that starts the value has those 12 characters cut off, leaving a relative
        /// link.
        /// </summary>
        private void RemoveBaseDomainFromLink(HtmlTag tag, XhtmlOptions options)
        {
            string[] attrNames=new string[] {"src", "href", "action"};
	        string val;
            foreach (string attrName in attrNames)
	        {
                val=tag.getAttribute(attrName);
		        if (!string.IsNullOrEmpty(val))
		        {
			        if (val.StartsWith(options.BaseDomain,StringComparison.CurrentCultureIgnoreCase))
			        {
				        tag.setAttribute(attrName, val.Remove(0,options.BaseDomain.Length));
			        }
			        else
			        if (options.HostDifferBaseDomain)
			        {
				        if (val.StartsWith(options.Host,StringComparison.CurrentCultureIgnoreCase))
				        {
					        tag.setAttribute(attrName, val.Remove(0,options.Host.Length));
				        }
			        }
			        break;
		        }
	        }
        }

        /// <summary>
        /// Copies this tag into targetDoc under parentNode, applies the strict XHTML clean-up when
        /// asked, and then copies the children last, so each child clone gets the finished tag as
        /// its parent.
        /// </summary>
        internal override HtmlNode Clone(bool asXhtmlStrict, HtmlDocument targetDoc, HtmlNode parentNode)
        {
            HtmlNode result = base.Clone(asXhtmlStrict, targetDoc, parentNode);
            
            var resultTag = result as HtmlTag;
            resultTag.tagDef = this.tagDef;
            resultTag._name=_name;
            resultTag._closing = _closing;
            resultTag._indexInParent = _indexInParent;
            resultTag._nodeType = _nodeType;
            resultTag._ownerDoc = targetDoc;
            resultTag.parent=parentNode;

            // The attribute list is cloned rather than shared, so the clean-up steps below change
            // only the copy.
            if (attributes!=null) resultTag._attributes=attributes.Clone(asXhtmlStrict);
            if (asXhtmlStrict)
            {
                // Doctype names keep their case because the declaration name is not an element
                // name.
                if (!resultTag.TagDef.isDoctype) resultTag._name=resultTag._name.ToLower();
                XhtmlOptions o = targetDoc.XhtmlOptions;
                // Old formatting tags are replaced first, so the later steps work on the
                // replacement tag.
                if (o.ReplaceOldFormattingTags) 
                {
                  XhtmlTag.ReplaceOldFormattingTags(resultTag);
                  XhtmlTag.ReplaceSpanFormatting(resultTag);
                }
                if (o.RemoveImgBorder && resultTag.TagDef.name == "img") XhtmlTag.RemoveBorder(resultTag, o.UseInlineStyles);
                if (o.RemoveImgName && resultTag.TagDef.name=="img")  XhtmlTag.RemoveAttribute(resultTag,"name");
                // IsTag compares the lowercased definition name, so "P" and "DIV" match too.
                if (o.RemovePAlign && resultTag.IsTag("p|div".Split('|')))
                {
                    XhtmlTag.RemoveAlign(resultTag, o.UseInlineStyles);
                }
                // Width and height are moved out of the style into attributes before the style
                // attribute is removed, so sizes given only in the style survive on tables and
                // images.
                if (!o.UseInlineStyles)
                {
                    if (resultTag.TagDef.name == "table" || resultTag.TagDef.name == "img")
                    {
                        XhtmlTag.SetWidthHeightAttributesByStyle(resultTag);
                    }
                    XhtmlTag.RemoveAttribute(resultTag, "style");
                }
                if (o.AddAltToImg && resultTag.TagDef.name=="img")
				{
					// A missing or empty alt becomes an alt attribute with an empty value, so the
					// image always carries the attribute.
					if (string.IsNullOrEmpty(resultTag.getAttribute("alt"))) resultTag.setAttribute("alt","");
				}
                if (o.RemoveInvalidAttributes)
                {
                    XhtmlTag.RemoveInvalidAttributes(resultTag, o.UseInlineStyles);
                }
            }
            // Link shortening runs whether or not strict mode is on, but only when a base domain
            // is configured.
            if (targetDoc.XhtmlOptions.RemoveBaseDomain && !string.IsNullOrEmpty(targetDoc.XhtmlOptions.BaseDomain))
            {
                RemoveBaseDomainFromLink(resultTag, targetDoc.XhtmlOptions);
            }
            

            if (ChildNodes != null) resultTag._childNodes=ChildNodes.Clone(asXhtmlStrict, targetDoc, resultTag);

            return resultTag;
        }

        /// <summary>
        /// Adds the names of all descendant tags, not this tag's own name, in depth-first order;
        /// the set drops repeated names.
        /// </summary>
        internal void FillTagNames(HashSet<string> tagNames)
        {
	        foreach (HtmlNode child in _childNodes)
	        {
		        if (child is HtmlTag)
		        {
			        HtmlTag tag=child as HtmlTag;
					tagNames.Add(tag.name);
					tag.FillTagNames(tagNames);
		        }
	        }
        
        }

        /// <summary>
        /// Copies a subtree under the simple-HTML options. A forbidden tag returns null, so its
        /// whole subtree is dropped. An allowed tag is copied in full. A tag that is neither
        /// allowed nor forbidden is kept only if it has children, as a nameless wrapper that keeps
        /// its content; without children it returns null.
        /// </summary>
        internal override HtmlNode CloneSimple(HtmlDocument targetDoc, HtmlNode parentNode, SimpleHtmlOptions simpleOptions)
        {
            bool isForbidden = simpleOptions.IsTagForbidden(name);
            if (isForbidden) return null;

            HtmlNode result = null;
            // Clone tag
            bool isAllowed = simpleOptions.IsTagAllowed(name);
            if (isAllowed || (!isForbidden && ChildNodes != null && ChildNodes.Count > 0)) result = base.CloneSimple(targetDoc, parentNode, simpleOptions);

            if (result != null)
            {
                var resultTag = result as HtmlTag;
                if (isAllowed)
                {
                    resultTag.tagDef = this.tagDef;
                    resultTag._name = _name;
                    resultTag._closing = _closing;
                    resultTag._nodeType = _nodeType;
                }
                else
                {
                    // The wrapper gets an empty-named definition and name, so IsValidTag is false
                    // and getOuterHtml writes only its inner content with no tags.
                    resultTag.tagDef = this.TagDef.EmptyTag;
                    resultTag._name = string.Empty;
                }

                resultTag._indexInParent = _indexInParent;
                resultTag._ownerDoc = targetDoc;
                resultTag.parent = parentNode;

                // Only allowed tags keep attributes, filtered by the simple options for this tag
                // name; a wrapper keeps the empty list from the constructor.
                if (attributes != null && isAllowed) resultTag._attributes = attributes.CloneSimple(resultTag.name, simpleOptions);
                // The flag is fixed to true, so simple copies are always lowercased and cleaned as
                // in strict mode.
                var asXhtmlStrict = true;
                if (asXhtmlStrict)
                {
                    if (!resultTag.TagDef.isDoctype) resultTag._name = resultTag._name.ToLower();
                    if (simpleOptions.ReplaceOldFormattingTags)
                    {
                        XhtmlTag.ReplaceOldFormattingTags(resultTag);
                        XhtmlTag.ReplaceSpanFormatting(resultTag);
                    }
                    // False selects attribute-based border removal, since simple copies do not use
                    // inline styles here.
                    if (simpleOptions.RemoveImgBorder && resultTag.TagDef.name == "img") XhtmlTag.RemoveBorder(resultTag, false);
                    if (simpleOptions.RemoveImgName && resultTag.TagDef.name == "img") XhtmlTag.RemoveAttribute(resultTag, "name");
                }

                if (targetDoc.XhtmlOptions.RemoveBaseDomain && !string.IsNullOrEmpty(targetDoc.XhtmlOptions.BaseDomain))
                {
                    RemoveBaseDomainFromLink(resultTag, targetDoc.XhtmlOptions);
                }


                // Children are copied with the same options; the list copy decides what happens to
                // the children whose copies return null.
                if (ChildNodes != null) resultTag._childNodes = ChildNodes.CloneSimple(targetDoc, resultTag, simpleOptions);

                return resultTag;
            }
            else return null;
        }


        /// <summary>
        /// Same copy and clean-up as Clone, but strict mode comes from the target document and the
        /// attributes are always cloned in strict form. The shared context is passed down to the
        /// children.
        /// </summary>
        internal override HtmlNode CopyFirst(HtmlDocument targetDoc, HtmlNode parentNode, CopyFirstContext context)
        {
            HtmlNode result = base.CopyFirst(targetDoc, parentNode, context);

            var resultTag = result as HtmlTag;
            resultTag.tagDef = this.tagDef;
            resultTag._name = _name;
            resultTag._closing = _closing;
            resultTag._indexInParent = _indexInParent;
            resultTag._nodeType = _nodeType;
            resultTag._ownerDoc = targetDoc;
            resultTag.parent = parentNode;

            if (attributes != null) resultTag._attributes = attributes.Clone(true);
            if (targetDoc.XhtmlStrict)
            {
                if (!resultTag.TagDef.isDoctype) resultTag._name = resultTag._name.ToLower();
                XhtmlOptions o = targetDoc.XhtmlOptions;
                if (o.ReplaceOldFormattingTags)
                {
                    XhtmlTag.ReplaceOldFormattingTags(resultTag);
                    XhtmlTag.ReplaceSpanFormatting(resultTag);
                }
                if (o.RemoveImgBorder && resultTag.TagDef.name == "img") XhtmlTag.RemoveBorder(resultTag, o.UseInlineStyles);
                if (o.RemoveImgName && resultTag.TagDef.name == "img") XhtmlTag.RemoveAttribute(resultTag, "name");
                if (o.RemovePAlign && resultTag.IsTag("p|div".Split('|')))
                {
                    XhtmlTag.RemoveAlign(resultTag, o.UseInlineStyles);
                }
                if (!o.UseInlineStyles)
                {
                    if (resultTag.TagDef.name == "table" || resultTag.TagDef.name == "img")
                    {
                        XhtmlTag.SetWidthHeightAttributesByStyle(resultTag);
                    }
                    XhtmlTag.RemoveAttribute(resultTag, "style");
                }
                if (o.AddAltToImg && resultTag.TagDef.name == "img")
                {
                    if (string.IsNullOrEmpty(resultTag.getAttribute("alt"))) resultTag.setAttribute("alt", "");
                }
                if (o.RemoveInvalidAttributes)
                {
                    XhtmlTag.RemoveInvalidAttributes(resultTag, o.UseInlineStyles);
                }
            }
            if (targetDoc.XhtmlOptions.RemoveBaseDomain && !string.IsNullOrEmpty(targetDoc.XhtmlOptions.BaseDomain))
            {
                RemoveBaseDomainFromLink(resultTag, targetDoc.XhtmlOptions);
            }


            if (ChildNodes != null) resultTag._childNodes = ChildNodes.CopyFirst(targetDoc, resultTag, context);

            return resultTag;
        }


        /// <summary>
        /// The definition name is lowercased before lookup, so the entries in tagList must be
        /// lowercase.
        /// </summary>
        private bool IsTag(string[] tagList)
        {
            return Functions.IndexInArray(tagList, this.TagDef.name.ToLower()) >= 0;
        }

		/// <summary>
		/// An existing attribute is updated in place and keeps its object and any other fields;
		/// otherwise a new attribute is added under the given name.
		/// </summary>
		public void setAttribute(string name, string value)
		{
			if (attributes==null) attributes=new AttributeList();
			if (!attributes.ContainsKey(name))
			{
				attributes.Add(name,new Attribute(name,value));	
			}
			else
			{
				Attribute attr=attributes[name];
				attr.value=value;
			}
		}

		/// <summary>
		/// The tags that ExistOnlySimpleTags accepts, in lowercase.
		/// </summary>
		static string[] simpletags= new string[] {"p","br"};


        /// <summary>
        /// A stored outer HTML in the base node wins; without one the markup is built without
        /// forcing closing tags on unclosed tags.
        /// </summary>
        protected override string getOuterHtml()
        {
            if (string.IsNullOrEmpty(_outerHtml)) return getOuterHtml(false);
            else return _outerHtml;
        }

        private string encodeAttribute(string value)
        {
            return encodeEntities(value, true);
        }

        /// <summary>
        /// Splits on ';' and spaces, drops empty items, and rejoins them with "; ". An item of the
        /// form charset=... gets the document encoding's web name and keeps the key's original
        /// case. E.g. "text/html;charset=ISO-8859-1" with UTF-8 gives "text/html; charset=utf-8".
        /// Items with no '=' or with more than one '=' are copied unchanged.
        /// </summary>
        private string ReplaceEncodingInContentType(string contentType, Encoding encoding)
        {
            string[] items= contentType.Split(new char[]{';',' ' }, StringSplitOptions.RemoveEmptyEntries);
            string result = string.Empty;
            for (int i=0; i<items.Length; i++)
	        {
                if (!string.IsNullOrEmpty(result)) result+="; ";
                string[] parts=items[i].Split('=');
                if (parts!=null && parts.Length==2)
	            {
                    string value=items[i];
                    if (parts[0].ToLower()=="charset")
                    {
                        value= parts[0]+"=" + encoding.WebName;
                    }
                    result+=value;
	            }
                else
                {
                    result+=items[i];
                }
	        }
            return result;
        }


        /// <summary>
        /// Builds the markup for this tag and its subtree. closeUnclosed forces a closing tag on
        /// paired tags with children that were not closed in the source. A tag without a valid
        /// definition writes no tags of its own, only its children.
        /// </summary>
        public string getOuterHtml(bool closeUnclosed)
        {

            // In strict mode a stray closing tag can be left out entirely when the options say so.
            if (closing==ClosingEnum.UNOPENED && ownerDocument.XhtmlStrict && ownerDocument.XhtmlOptions.OmitUnopenedClosingTags)
            {
                return string.Empty;
            }

		    string result = string.Empty;

		    bool isValid=IsValidTag;
            string tagName = string.Empty;
		    if (isValid) 
			{
				// A stray closing tag is written as the closing tag it was.
				result = closing == ClosingEnum.UNOPENED ? "</" : "<";
                // Strict mode lowercases element names; doctype names are written as stored.
                if (ownerDocument.XhtmlStrict && !this.TagDef.isDoctype) tagName = name.ToLower(); else tagName = name;
				result+=tagName; 

                if (name.ToLower() == "meta")
                {
                    // getAttribute returns an empty string for a missing attribute, so ToLower is
                    // applied to a string and not to null.
                    if (getAttribute("http-equiv").ToLower() == "content-type")
                    {
                        // Force new content encoding
					    string content =getAttribute("content");
					    // Writing the tag changes the meta attribute itself, so the stored
					    // attribute afterwards also carries the document encoding. An empty
					    // content defaults to utf-8 whatever the document's encoding is.
					    if (string.IsNullOrEmpty(content)) content="text/html; charset=utf-8"; else content=ReplaceEncodingInContentType(content,ownerDocument.encoding);
                        setAttribute("content",content);
                    }
                }


                if (attributes != null && attributes.Count > 0)
                {
                    foreach (Attribute attrib in attributes.Values)
                    {
                        result += " ";
                        string attribName;
                        if (ownerDocument.XhtmlStrict && !this.TagDef.isDoctype) attribName = attrib.name.ToLower(); else attribName = attrib.name;
                        // Valueless attributes are written bare when the definition allows that or
                        // when not in strict mode; otherwise they take the minimized XHTML form,
                        // e.g. checked="checked".
                        if (attrib.empty && (this.TagDef.emptyAttributesAllowed || (!ownerDocument.XhtmlStrict)))
                        {
                            result += attribName;
                        }
                        else
                        {
                            // Attributes stored with no name, such as quoted strings that stood
                            // alone in the source, are written as just the quoted value.
                            if (!string.IsNullOrEmpty(attrib.name)) result=result+attribName+"=";
                            if (attrib.empty) result = result + "\""+ attribName +"\"";
                            else
                            if (attrib.encodeValue)
                                result = result + "\"" + encodeAttribute(attrib.value) + "\"";
                            else
                                result = result + "\"" + attrib.value + "\"";
                        }
                    }

                }
		    }


            if (!isUnpair())
            {
                // not unpair tag
                bool anyChilds = hasChildren();
                if (anyChilds)
                {
                    if (isValid) result += ">";
                    result += getInnerHtml();
                    if (isValid)
                    {
						// A closing tag is written when the source closed the tag, when the caller
						// asks for it, or in strict mode.
						if (closing==ClosingEnum.NORMAL_CLOSED | closeUnclosed | ownerDocument.XhtmlStrict)
						{
							HtmlNode lastChild=ChildNodes[ChildNodes.Count-1];
							// An INLINE child tag counts as text here; remarks and whitespace
							// nodes do not.
							bool lastIsText=(lastChild is HtmlText) && !(lastChild is HtmlRemark) && !(lastChild is HtmlWhitespace);
                            if (lastChild is HtmlTag)
                            {
                                HtmlTag lastTagChild=lastChild as HtmlTag;
                                lastIsText = (lastTagChild.TagDef.type== HtmlTagTypeEnum.INLINE );
                            }

							// For a tag that was not closed in the source, the added closing tag
							// goes right after the last non-whitespace character, e.g. "<p>Hi\r\n"
							// becomes "<p>Hi</p>\r\n", so trailing whitespace stays outside the
							// element.
							if (!(closing==ClosingEnum.NORMAL_CLOSED) & lastIsText)
							{
								// closing tag move away from text
								for (int i=result.Length-1;i>=0;i--)
								{
									if (!Functions.isWhiteSpace(result[i]))
									{
										result=result.Insert(i+1,"</"+tagName+">");
										break;
									}
								}
							}
							else
							{
								result=result+ "</"+tagName+">";
							}
						}
                    }
                }
                else
                {
                    if (isValid)
                    {
                        // Childless tags self-close as " />" when marked single, or in strict mode
                        // when they were auto-closed or left unclosed.
                        if (closing == ClosingEnum.SINGLE || (ownerDocument.XhtmlStrict &&
                            (closing==ClosingEnum.AUTO_CLOSED_SINGLE || ((closing==ClosingEnum.AUTO_CLOSED_WITHCHILDREN || closing==ClosingEnum.UNCLOSED) && !anyChilds)))) 
                            result += " />";
                        else
                            result += ">";
                        // A childless tag closed normally in the source is written as an empty
                        // pair "<x></x>", while SINGLE gives "<x />" with no closing tag.
                        if (closing==ClosingEnum.NORMAL_CLOSED)
                        {
                            result=result+ "</"+tagName+">";
                        }                    
                    
                    }
                }
            }
            else
            {
                // unpair tag
                if (ownerDocument.XhtmlStrict && !TagDef.isDoctype) result += " /";
                result += ">";
            }

            return result;
        }


        /// <summary>
        /// Joins the children's outer HTML. A line break goes between two adjacent non-text
        /// children unless this tag is inline or paragraph, by either its constructor type or its
        /// definition. E.g. two li children of a list are written on separate lines, while text
        /// stays directly against its neighbours.
        /// </summary>
        private string getInnerHtml()
        {
            string result=string.Empty;
			HtmlNode lastNode=null;
            foreach (HtmlNode child in ChildNodes)
            {
				// Source format
				if (!string.IsNullOrEmpty(result) && _type!=HtmlTagTypeEnum.INLINE && TagType!=HtmlTagTypeEnum.PARAGRAPH && 
					TagType!=HtmlTagTypeEnum.INLINE && !(lastNode is HtmlText) && !(child is HtmlText) ) result += "\r\n";
				result+=child.outerHtml;
				lastNode=child;
            }
            return result;
        }


        /// <summary>
        /// Reads attributes from the source between the tag name and position.endPos, inclusive,
        /// with a small state machine: inName collects a name, waitForValue follows '=', and
        /// inAttrib collects a value, quoted or not (quote '\0'). Parsing starts only if whitespace
        /// follows the name, so "&lt;br/&gt;" gets no attributes. Named attributes are keyed by
        /// name. Values with no name, and bare names ended by '/' or '&gt;', are keyed by the
        /// running counter nr as a string.
        /// </summary>
        internal void parseAttributes(string source, TagPosition position)
        {
			_attributes=new AttributeList();
            if (string.IsNullOrEmpty(source)) return;
            int pos = position.startPos + position.tagName.Length + 1;
            if (pos > source.Length - 1) return;
            char ch = source[pos];
            if (Functions.isWhiteSpace(ch))
            {

                bool inAttrib = false;
                bool waitForValue = false;
                bool inName = false;
                bool searchAfterSpace = false;
                char quote = '\0';
                string name = string.Empty;
                string value = string.Empty;
                int nr = 1;
                for (int i = pos + 1; i <= position.endPos; i++)
                {
                    ch = source[i];
                    if (!inAttrib)
                    {
                        // Where the definition allows valueless attributes, a quote outside any
                        // value starts a nameless quoted value. A finished bare name still waiting
                        // is stored first.
                        if ((ch == '\"' || ch == '\'') && !waitForValue && this.TagDef.emptyAttributesAllowed)
                        {
                            if (searchAfterSpace && !string.IsNullOrEmpty(name))
                            {
                                searchAfterSpace = false;
                                _attributes.Add(name, new Attribute(name));
                                name = string.Empty;
                                nr++;
                            }

                            inAttrib = true;
                            name = string.Empty;
                            quote = ch;
                            value = string.Empty;
                        }
                        else if (!(Functions.isWhiteSpace(ch) || (ch == '/' && !waitForValue) || ch == '>'))
                        {
							if (inName)
                            {
                                if (ch != '=')
                                {
                                    // Another name character after whitespace means the previous
                                    // name had no value, so it is stored valueless, unless one of
                                    // that name already exists.
                                    if (searchAfterSpace && !string.IsNullOrEmpty(name))
                                    {
                                        searchAfterSpace = false;
										if (!_attributes.ContainsKey(name)) _attributes.Add(name, new Attribute(name));
                                        name = string.Empty;
                                        nr++;
                                    }
                                    name = name + ch;
                                }
                                else
                                {
                                    // '=' is still accepted after whitespace, so "a = b" parses as
                                    // a=b: the name stays open across the gap, and spaces before
                                    // the value are skipped.
                                    searchAfterSpace = false;
                                    inName = false;
                                    waitForValue = true;
                                    value = string.Empty;
                                }
                            }
                            else
                            {
                                // After '=', a quote starts a quoted value; any other character
                                // starts an unquoted value that ends at whitespace or '>'.
                                if (waitForValue)
                                {
                                    // After '=', a quote starts a quoted value; any other
                                    // character starts an unquoted value that ends at whitespace
                                    // or '>'.
                                    if (ch == '\'' || (ch == '"'))
                                    {
                                        quote = ch;
                                        inAttrib = true;
                                    }
                                    else
                                    {
                                        quote = '\0';
                                        inAttrib = true;
                                        value = ch + "";
                                    }
                                }
                                else
                                {
                                    inName = true;
                                    searchAfterSpace = false;
                                    name = ch + "";
                                }
                            }

                        }
                        else
                        {
                            // Whitespace ends the current name but keeps it open for a later '='.
                            if (Functions.isWhiteSpace(ch))
                            {
                                if (inName)
                                {
                                    searchAfterSpace = true;
                                    waitForValue = false;
                                }
                            }
                            else
                            {
                                // '/' or '>' outside a value stores a pending bare name under the
                                // counter key and resets all state.
                                if (!string.IsNullOrEmpty(name) & inName)
                                {
                                    _attributes.Add(nr + "", new Attribute(name));
                                    nr++;
                                }
                                else
                                if (!string.IsNullOrEmpty(value) & waitForValue)
                                {
                                    _attributes.Add(nr+"", new Attribute(name,value));
                                }

                                name = string.Empty;
                                value = string.Empty;

                                waitForValue = false;
                                inName = false;
                                inAttrib = false;
                            }

                        }
                    }
                    else
                    {
                        // Only the matching quote ends the value, so "title='say \"hi\"'" keeps
                        // the double quotes inside.
                        if (quote != '\0')
                        {
                            if (ch != quote)
                            {
                                value = value + ch;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(name))
                                {
                                    _attributes.Add(nr+"", new Attribute(name,value));
                                    
                                }
                                else
                                {
                                    // A repeated attribute name keeps the last value seen.
                                    if (_attributes.ContainsKey(name))
                                    {
                                        _attributes[name] = new Attribute(name, value);
                                    }
                                    else
                                    {
                                        _attributes.Add(name, new Attribute(name, value));
                                    }
                                }
                                nr++;
                                inAttrib = false;
                                waitForValue = false;
                                inName = false;
                                name = string.Empty;
                                value = string.Empty;
                            }
                        }
                        else
                        {
                            // An unquoted value ends at '>' or whitespace; "href=a/b" keeps
                            // its slash.
                            if (ch == '>' || Functions.isWhiteSpace(ch))
                            {
                                if (!waitForValue)
                                {
                                    if (!string.IsNullOrEmpty(name))
                                    {
										if (!_attributes.ContainsKey(name)) _attributes.Add(name, new Attribute(name));
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(name))
                                        _attributes.Add(nr+"", new Attribute(name,value));
                                    else
                                        _attributes[name] = new Attribute(name, value);
                                }

                                inAttrib = false;
                                waitForValue = false;
                                name = string.Empty;
                                value = string.Empty;
                                nr++;
                            }
                            else
                            {
                                value = value + ch;
                            }
                        }
                    }
                }
                // Whatever is still open at endPos is stored: a bare name under the counter key,
                // or a value, even one whose quote was never closed, under its name or the
                // counter.
                if (inName && !string.IsNullOrEmpty(name))
                {
                    _attributes.Add(nr + "", new Attribute(name));
                }
                else
                if (waitForValue && (!string.IsNullOrEmpty(value) || !string.IsNullOrEmpty(name)))
                {
                    if (string.IsNullOrEmpty(name)) 
                        _attributes.Add(nr + "", new Attribute(name, value));
                    else
                    {
                        if (_attributes.ContainsKey(name))
                        {
                            _attributes[name] = new Attribute(name, value);
                        }
                        else
                        {
                            _attributes.Add(name, new Attribute(name, value));
                        }
                    }
                }
            }
        }

        public TagDef TagDef
        {
            get
            {
                // The definition is resolved lazily because ownerDocument may be unset when the
                // constructor runs; it stays null until the tag has a document.
                if (tagDef==null) assignTagDef();
                return tagDef;
            }
            set
            {
                tagDef=value;
            }
        }

        /// <summary>
        /// Reads the field, not the lazy property, so a tag whose definition is not yet resolved
        /// counts as paired.
        /// </summary>
        internal bool isUnpair()
        {
            if (tagDef != null && tagDef.isUnpair) return true;
            else return false;
        }

        /// <summary>
        /// Gives name="value", or an empty string when the attribute is missing or empty.
        /// </summary>
        private string getAttrNameValue(string name)
        {
            string value = getAttribute(name);
            if (!string.IsNullOrEmpty(value)) return name + "=\"" + value + "\"";
            else return string.Empty;

        }

        /// <summary>
        /// Builds a short debug label from a few attributes chosen by tag name: the main one, then
        /// id, then a descriptive one. E.g. an img with src a.png, id i1 and alt x gives TAG:
        /// &lt;img src="a.png" id="i1" alt="x"&gt; followed by the inner text. Stray closing tags
        /// are labelled ERR TAG with "&lt;/".
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;

            string main = string.Empty;
            string des = string.Empty;
            string pref = getAttrNameValue("id");
            switch (_name)
            {
                case "a":
                    main = "href";
                    break;
                case "img":
                    main = "src";
                    des = "alt";
                    break;
                case "div":
                case "span":
                case "p":
                    des = "class";
                    break;
                case "form":
                    main = "action";
                    des = "name";
                    break;
                case "input":
                    main = "type";
                    des = "name";
                    break;
            }

            if (!(string.IsNullOrEmpty(main) && string.IsNullOrEmpty(pref)) || !string.IsNullOrEmpty(des))
            {
                if (!string.IsNullOrEmpty(main))
                {
                    if (!string.IsNullOrEmpty(result)) result += " ";
                    result += getAttrNameValue(main);
                }
                if (!string.IsNullOrEmpty(pref))
                {
                    if (!string.IsNullOrEmpty(result)) result += " ";
                    result += pref;
                }
                if (!string.IsNullOrEmpty(des))
                {
                    if (!string.IsNullOrEmpty(result)) result += " ";
                    result += getAttrNameValue(des);
                }
                if (!string.IsNullOrEmpty(result)) result = " " + result;
            }

            if (closing == ClosingEnum.UNOPENED) return "ERR TAG: </" + name + result + ">" + innerText;
            else return "TAG: <" + name + result + ">" + innerText;
        }

        /// <summary>
        /// Looks only at direct children. The argument is lowercased but compared exactly with the
        /// stored name, so only lowercase stored names match.
        /// </summary>
        internal HtmlNodeList SelectNodesByName(string aName)
        {
            HtmlNodeList list = new HtmlNodeList();
            string lname = aName.ToLower();
            foreach (HtmlNode node in ChildNodes)
            {
				if (node is HtmlTag)
				{
					HtmlTag tag=node as HtmlTag;
					if (tag.name==lname)
					{
						list.Add(tag);
					}
				}
            }
            return list;
        }

        internal void addSubNodesByXPath(XPath xPath, HtmlNodeList list)
        {
            for (int i =0; i< ChildNodes.Count; i++)
            {
                HtmlNode node = ChildNodes[i];
                node.addNodesByXPath(xPath, list);
            }
            if (xPath.Count==1)
            {
                addAttributesByName(xPath[0],list);
            }
        }

        /// <summary>
        /// "." returns this tag. When the path ends at an id that is unique in the document and
        /// exists, the search jumps to that tag and drops as many leading steps as its nesting
        /// depth. Otherwise an absolute path starts at the document root, a relative path whose
        /// first step is the current node starts here, and any other relative path starts at the
        /// children.
        /// </summary>
        public HtmlNodeList SelectNodes(string xpath)
        {
            HtmlNodeList list = new HtmlNodeList();

            if (xpath == ".")
            {
                list.Add(this);
                return list;
            }

            XPath xPath = new XPath(xpath);
            // check if lastId defined
            if (!string.IsNullOrEmpty(xPath.lastId) && !ownerDocument.areDuplicatesId && ownerDocument.getTagById(xPath.lastId) != null)
            {
                XPath childXPath;


                HtmlNode node=ownerDocument.getTagById(xPath.lastId);
                int parentNesting=node.getNesting();
                childXPath=xPath.getTail(parentNesting);
                node.addNodesByXPath(childXPath, list);

                
            }
            else
            {
                if (!xPath.isRelative)
                {
                    ownerDocument.rootNode.addNodesByXPath(xPath, list);
                }
                else
                {
                    if (xPath[0].IsCurrent()) addNodesByXPath(xPath, list, false);
                    else
                    {
                        addSubNodesByXPath(xPath, list);
                    }
                }
            }

            return list;


        }



        /// <summary>
        /// Missing attributes give an empty string, so callers can compare or call string methods
        /// without a presence check.
        /// </summary>
        public string getAttribute(string attribName)
        {
            if (attributes!=null && attributes.ContainsKey(attribName)) return attributes[attribName].value;
            else return string.Empty;
        }

        /// <summary>
        /// Returns the first child text that is neither a remark nor whitespace. With skipTags
        /// false the search stops at the first child tag, so text that follows a tag is not found.
        /// </summary>
        internal HtmlNode getFirstTextNode(bool skipTags)
        {
            foreach (HtmlNode child in ChildNodes)
            {
                if (child is HtmlText && !(child is HtmlRemark) && !(child is HtmlWhitespace))
                {
                    return child;
                }
                if (child is HtmlTag && !skipTags) break;
            }
            return null;
        }

        internal override string getNodeValue(string nodeName)
        {
            if (nodeName == ".")
            {
                if (hasChildren())
                {
                    HtmlNode txt = getFirstTextNode(false);
                    if (txt!=null && txt is HtmlText) return (txt as HtmlText).value;
                    else return string.Empty;

                }
                else return string.Empty;
            }
            else
            if (nodeName.StartsWith("@"))
            {
                string attrName = nodeName.Substring(1);
                return getAttribute(attrName);
            }
            else
            {
                // Other names return the inner text of the first child tag with exactly that name.
                foreach (HtmlNode child in ChildNodes)
                {
                    if (child is HtmlTag)
                    {
                        HtmlTag tag = child as HtmlTag;
                        if (tag.name==nodeName)
                        {
                            return tag.innerText;
                        }
                    }
                }
                return string.Empty;
            }
        }



        /// <summary>
        /// Without an owner document nothing happens; a name the document does not know leaves any
        /// earlier definition in place.
        /// </summary>
        internal void assignTagDef()
        {
            if (ownerDocument != null)
            {
                TagDef tagDef = ownerDocument.getTagDefByName(name);
                if (tagDef != null) this.tagDef = tagDef;
            }
        }

        /// <summary>
        /// Parses the current style into a StyleRule, sets one property, and writes the rule back;
        /// overwrite decides whether an existing value is replaced. The empty flag follows the
        /// result, so an empty style is handled as a valueless attribute.
        /// </summary>
        internal void addToInlineStyle(string name, string value, bool overwrite)
        {
            Attribute styleAttr=null;
            if (attributes.ContainsKey("style"))  styleAttr = attributes["style"];
            else 
            {
                styleAttr=new Attribute("style");
                attributes.Add("style",styleAttr);
            }
			StyleRule rule = new StyleRule(styleAttr.value);
            rule.setAttribute(name, value, false, overwrite);
            styleAttr.value=rule.ToString();
            styleAttr.empty = string.IsNullOrEmpty( styleAttr.value);
        }

		/// <summary>
		/// True when every descendant tag is p or br with no attributes; text is ignored and a tag
		/// with no child tags gives true. The first failing tag ends the walk.
		/// </summary>
		public bool ExistOnlySimpleTags()
		{
			bool result=true;
			HtmlTag tag;
			foreach (HtmlNode child in _childNodes)
			{
				if (child is HtmlTag)
				{
					tag=child as HtmlTag;
					if (Array.IndexOf(simpletags, tag.name.ToLower())<0) result=false;else result=(tag.attributes.Count==0);
					if (result) result=tag.ExistOnlySimpleTags();
					if (!result) break;
				}
			}
			return result;
		}

        internal void addAttributesByName(XPathItem xPathItem, HtmlNodeList list)
        {
            foreach (XPathNode child in xPathItem)
            {
                if (child.name.StartsWith("@"))
                {
                    string name = child.name.Substring(1).ToLower();
                    foreach (Attribute attrib in attributes.Values)
                    {
                        if (attrib.name.ToLower() == name)
                        {
                            if (child.conditions.match(attrib))
                            {
                                list.Add(attrib);
                            }
                        }
                    }

                }

            }
        }
        /// <summary>
        /// Preorder search that includes this tag; names are compared without case.
        /// </summary>
        internal HtmlTagList SelectTags(string tagName)
        {
            HtmlTagList list = new HtmlTagList();
            if (name.ToLower() == tagName.ToLower()) list.Add(this);
            foreach (HtmlNode child in _childNodes)
            {
                if (child is HtmlTag)
                {
                    HtmlTag tag=child as HtmlTag;
                    HtmlTagList childList = tag.SelectTags(tagName);
                    list.AddRange(childList);
                }
            }
            return list;
        }

		/// <summary>
		/// The lowercased tag name is looked up in tagNames, so entries must be lowercase to match;
		/// a null array gives an empty list.
		/// </summary>
		internal HtmlTagList SelectTags(params string[] tagNames)
		{
			HtmlTagList list = new HtmlTagList();
			if (tagNames==null) return list;
			if (!(Array.IndexOf(tagNames, name.ToLower())==-1)) list.Add(this);
            foreach (HtmlNode child in _childNodes)
            {
				if (child is HtmlTag)
				{
					HtmlTag tag=child as HtmlTag;
					HtmlTagList childList = tag.SelectTags(tagNames);
					list.AddRange(childList);
				}
            }
            return list;
		}


        /// <summary>
        /// Returns the first match in preorder, starting with this tag, or null when none matches.
        /// </summary>
        internal HtmlTag SelectFirstTag(string tagName)
        {
            if (name.ToLower() == tagName.ToLower()) return this;
            foreach (HtmlNode child in _childNodes)
            {
                if (child is HtmlTag)
                {
                	HtmlTag tag=child as HtmlTag;
                    HtmlTag result = tag.SelectFirstTag(tagName);
                    if (result != null) return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a property's value from an inline style string. A name without a hyphen falls back
        /// to its "-left" form, e.g. asking for "margin" in "margin-left:5px" returns the
        /// margin-left value. An empty style or a missing property gives an empty string.
        /// </summary>
        static public string getStyleAttribute(string styleLine, string attrName)
        {
            if (string.IsNullOrEmpty(styleLine)) return string.Empty;

            var rule = new StyleRule(styleLine);
            if (rule.Attributes.Count == 0) return string.Empty;
            var attr=rule.Attributes.find(attrName);
            if (attr==null && !attrName.Contains("-"))
            {
                attr=rule.Attributes.find(attrName+"-left");
            }

            if (attr!=null)
            {
                return attr.values;
            }
            else return string.Empty;
        }

		/// <summary>
		/// Appends the tag, gives it this tag's owner document, and sets its index to the list
		/// count before the add.
		/// </summary>
		public void AddChildTag(HtmlTag tag)
		{
			tag.ownerDocument=this.ownerDocument;
			if (_childNodes==null) _childNodes=new HtmlNodeList();
			int i=0;
			if (_childNodes.Count > 0) i=_childNodes.Count;
			_childNodes.Add(tag);
			tag.indexInParent=i;
		}

		/// <summary>
		/// A null beforeTag appends. Otherwise the cached index of beforeTag is tried first and,
		/// when that slot holds another node, the list is searched. Every child tag after the
		/// insert point has its index raised by one; text nodes carry no index. A beforeTag that is
		/// not a child throws IndexOutOfRangeException.
		/// </summary>
		public void InsertChildTag(HtmlTag tag, HtmlTag beforeTag)
		{
			tag.parent=this;
			tag.ownerDocument=this.ownerDocument;
			if (_childNodes==null)
			{
				_childNodes=new HtmlNodeList();
				_childNodes.Add(tag);
				tag.indexInParent=0;
			}
			else
			{
				if (beforeTag==null)
				{
					_childNodes.Add(tag);
					tag.indexInParent=_childNodes.Count-1;
				}
				else
				if (ReferenceEquals(_childNodes[beforeTag.indexInParent], beforeTag))
				{
					tag.indexInParent=beforeTag.indexInParent;
					_childNodes.Insert(beforeTag.indexInParent,tag);
					for (int i=tag.indexInParent+1; i<_childNodes.Count; i++)
					{
						if (_childNodes[i] is HtmlTag) 
						{
							((HtmlTag) _childNodes[i]).indexInParent++;
						}
					}
				}
				else
				{
					int pos=_childNodes.IndexOf(beforeTag);
					if (pos>=0)
					{
						_childNodes.Insert(pos,tag);
						tag.indexInParent=beforeTag.indexInParent;
						for (int i=pos+1; i<_childNodes.Count; i++)
						{
							if (_childNodes[i] is HtmlTag) 
							{
								((HtmlTag) _childNodes[i]).indexInParent++;
							}
						}
					}
					else
					{
						throw new IndexOutOfRangeException("Tag beforeTag not found");
					}
				}
			}

		}

		/// <summary>
		/// Inserts text that will not be entity-encoded.
		/// </summary>
		public void InsertRawTextBeforeTag(string text, HtmlTag beforeTag)
		{
			InsertTextBeforeTag(text,false, beforeTag);
		}

		/// <summary>
		/// Inserts text that will be entity-encoded.
		/// </summary>
		public void InsertTextBeforeTag(string text, HtmlTag beforeTag)
		{
			InsertTextBeforeTag(text,true, beforeTag);
		}

		/// <summary>
		/// Finds the insert point the same way as InsertChildTag, including the fallback search and
		/// the exception when beforeTag is not a child.
		/// </summary>
		private void InsertTextBeforeTag(string text, bool encode, HtmlTag beforeTag)
		{
			HtmlNode node=new HtmlText(text,encode);
			node.parent=this;
			if (_childNodes==null)
			{
				_childNodes=new HtmlNodeList();
				_childNodes.Add(node);
			}
			else
			{
				if (beforeTag==null)
				{
					_childNodes.Add(node);
				}
				else
				if (ReferenceEquals(_childNodes[beforeTag.indexInParent], beforeTag))
				{
					_childNodes.Insert(beforeTag.indexInParent,node);
				}
				else
				{
					int pos=_childNodes.IndexOf(beforeTag);
					if (pos>=0)
					{
						_childNodes.Insert(pos,node);
					}
					else
					{
						throw new IndexOutOfRangeException("Tag beforeTag not found");
					}
				}
			}
		}


		/// <summary>
		/// A definition with an empty name, such as the wrapper definition CloneSimple uses, counts
		/// as invalid, just like a missing definition.
		/// </summary>
		public bool IsValidTag
		{
			get 
			{ 
				if (this.TagDef == null || string.IsNullOrEmpty(this.TagDef.name)) return false;
				else return true;
			}
		}

		internal bool isParagraph()
		{
			if (IsValidTag && TagDef.type==HtmlTagTypeEnum.PARAGRAPH ) return true;
			else return false;
		}

		/// <summary>
		/// A list item is a valid BOX tag whose definition name is exactly "li".
		/// </summary>
		internal bool isListItem()
		{
            if (IsValidTag && TagDef.type==HtmlTagTypeEnum.BOX && TagDef.name=="li") return true;
			else return false;
		}

        /// <summary>
        /// Only checks that the key exists, so an attribute with an empty value still counts.
        /// </summary>
        public bool hasAttribute(string attrName)
        {
            if (attributes != null && attributes.ContainsKey(attrName)) return true;
            else return false;
        }
    }
}
