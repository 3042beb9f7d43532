/*
 * Turns HTML text or bytes into an HtmlDocument tree, can write that tree back out as XHTML, and
 * also splits img srcset values into URLs. Parsing makes two passes over the shared _source
 * string. First, createTagPositionList records, in order, the span and kind of every tag, comment,
 * CDATA section and script element. Then createHtmlNodeTree and createNodes walk that list
 * recursively, turning the gaps between tags into text nodes and keeping _openedTags as the stack
 * of ancestors while closing tags are matched. Tag kinds come from an embedded XML table that the
 * constructor loads, and entity references in text and attribute values are decoded by name or
 * numeric code. Because every parse keeps its working state in fields, calls on one instance must
 * not overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;

namespace Quaretix.InShop.Modules.HtmlParser.Parser
{

    public class HtmlParser
    {
        /// <summary>
        /// The text being parsed. Every startPos, endPos, innerStart and innerEnd in the position
        /// list is an index into it. HtmlToXhtml also leaves its output string here.
        /// </summary>
        private string _source;
        /// <summary>
        /// Tag, comment and CDATA spans in source order, rebuilt by each parse. parse(byte[])
        /// clears it so that getEncoding builds one from the ASCII view of the bytes.
        /// </summary>
        private TagPositionList _tagPositionList;
        /// <summary>
        /// Stack of the tags whose children are being built. createHtmlNodeTree pushes a tag before
        /// its children and pops it afterwards, and findClosingTagIndex receives the stack when
        /// deciding where a tag ends.
        /// </summary>
        private HtmlNodeList _openedTags;
        /// <summary>
        /// Filled once by the constructor and looked up by lowercase name in getTagDefByName. Each
        /// parsed document is given this same table.
        /// </summary>
        private TagDefsTable _tagDefs;
        private Hashtable _boxingTags;
        private Hashtable _paragraphTags;
        private Hashtable _inlineTags;
        /// <summary>
        /// Maps entity names to characters stored as boxed char values. The keys are
        /// case-sensitive, so "Aacute" and "aacute" are separate entries.
        /// </summary>
        private Hashtable _entities;
        /// <summary>
        /// The document being built. createHtmlNodeAtPosition makes it the owner of each new tag
        /// and registers every id attribute in it.
        /// </summary>
        private HtmlDocument _doc;

        /// <summary>
        /// Sentinel that parseSrcset feeds in as one extra character after the end of the input, so
        /// pending state is flushed.
        /// </summary>
        private const char EOF = '\0';

        /// <summary>
        /// Stays Unicode for string input. It is replaced only while parse(byte[]) detects the
        /// encoding of raw bytes.
        /// </summary>
        private Encoding _encoding = Encoding.Unicode;

        /// <summary>
        /// When true, text is not whitespace-cleared and whitespace-only runs are kept as
        /// HtmlWhitespace nodes. HtmlToXhtml sets it to true and leaves it set for later calls.
        /// </summary>
        public bool PreserveWhiteSpace { get { return _preserveWhiteSpace; } set { _preserveWhiteSpace = value; } }
        private bool _preserveWhiteSpace = false;

        /**
         * Konstruktor
         **/
        public HtmlParser()
        {
            // On .NET Core and later, code pages such as windows-1250 are available to
            // Encoding.GetEncoding only after this provider is registered. getEncoding depends on
            // it for charset names read from documents.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Definitions must exist before any parse, because createTag resolves every tag name
            // against them.
            loadTagDefs();
            loadEntities();
        }

        #region Parse part

        /**
         * Hlavni metoda
         * Vola ostatni metody a nastavuje potrebne promenne tridy
         **/
        public HtmlDocument parse(string source, bool CheckSimpleDocument)
        {
            _source = source;

            _openedTags = new HtmlNodeList();

            // Resets any encoding left by an earlier byte parse. parse(byte[]) therefore restores
            // the detected value afterwards.
            _encoding = Encoding.Unicode;

            // Must run before the two tree builders below, because both read _tagPositionList.
            _tagPositionList = createTagPositionList();

            HtmlDocument doc = new HtmlDocument();
            doc.encoding = _encoding;
            // Set before any node is created, so ids and owner links go to this document rather
            // than the previous one.
            _doc = doc;
            // Builds the nodes that come before the html or body tag. It is null when no tag comes
            // before that tag or neither tag exists.
            doc.TopLevelNodes = createTopLevelNodes();
            doc.rootNode = createHtmlTree();

            doc.TagDefs = _tagDefs;

            if (CheckSimpleDocument)
                doc.CheckSimpleHtmlDocument();

            return doc;
        }

        public HtmlDocument parse(string source)
        {
            return parse(source, false);
        }

        public HtmlDocument parse(byte[] source)
        {
            // ASCII view of the bytes. Bytes above 0x7F decode as '?', but the markup characters
            // survive, which is enough to locate an XML declaration or meta tag.
            byte[] unicodeBytes = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, source);
            _source = Encoding.Unicode.GetString(unicodeBytes);

            _openedTags = new HtmlNodeList();
            // Cleared so that getEncoding rebuilds the positions from this provisional text.
            _tagPositionList = null;

            _encoding = getEncoding();
            // The original bytes are decoded a second time, now with the detected encoding. The
            // default is UTF-8 when nothing is declared.
            unicodeBytes = Encoding.Convert(_encoding, Encoding.Unicode, source);
            _source = Encoding.Unicode.GetString(unicodeBytes);
            // parse(string) resets _encoding to Unicode, so the document is given the detected one
            // afterwards.
            Encoding encoding = _encoding;
            // Re-parses from scratch, rebuilding the position list against the correctly decoded
            // text.
            HtmlDocument doc = parse(_source);
            doc.encoding = encoding;
            return doc;
        }

        #endregion

        #region Export method
        public string HtmlToXhtml(string source, bool CheckSimpleHtmlDocument)
        {
            return HtmlToXhtml(source, null, CheckSimpleHtmlDocument);
        }

        public string HtmlToXhtml(string source, XhtmlOptions options, bool CheckSimpleHtmlDocument)
        {
            return HtmlToXhtml(source, options, CheckSimpleHtmlDocument, false);
        }

        public string HtmlToXhtml(string source, XhtmlOptions options, bool CheckSimpleHtmlDocument, bool onlyBody)
        {
            PreserveWhiteSpace = true;
            HtmlDocument doc = parse(source, CheckSimpleHtmlDocument);

            // False when createHtmlNodeTree had to make a body because the source had no html or
            // body tag. getOuterHtml then receives false.
            bool enclosingTags = doc.rootNode.wasInSource;

            // _source is reused as the output buffer. It stays empty when a simple document has no
            // body tag.
            _source = string.Empty;

            if (options != null)
                doc.XhtmlOptions = options;
            else
            {
                if (doc.XhtmlOptions == null)
                    doc.XhtmlOptions = new XhtmlOptions();
            }

            // A document marked as simple yields only the formatted text of its body. Otherwise
            // the markup is written from a clone, either whole or just the inner HTML of body.
            if (doc.IsSimpleHtml)
            {
                HtmlTag tag = doc.GetBodyTag();
                if (tag != null)
                {
                    _source = tag.GetFormatedText();
                }
            }
            else
            {
                HtmlDocument xhtmlDoc = doc.Clone(true);
                if (!onlyBody)
                    _source = xhtmlDoc.getOuterHtml(enclosingTags);
                else
                {
                    HtmlTag tag = xhtmlDoc.GetBodyTag();
                    // With onlyBody set but no body tag, the whole document is written instead.
                    if (tag != null)
                        _source = tag.innerHtml;
                    else
                        _source = xhtmlDoc.getOuterHtml(enclosingTags);
                }
            }

            return _source;
        }
        #endregion

        /// <summary>
        /// Reads HtmlTags.xml from the assembly resources. The section a tag sits under (paragraph,
        /// boxing, document, inline or other) decides its HtmlTagTypeEnum. The type is set after
        /// load, so the section overrides anything load assigns.
        /// </summary>
        private void loadTagDefs()
        {
            _tagDefs = new TagDefsTable();

            XmlDocument xml = new XmlDocument();
            using Stream str = GetEmbeddedFile("HtmlParser", "HtmlTags.xml");
            xml.Load(str);

            XmlNodeList list;
            TagDef def;
            list = xml.SelectNodes("TAGS/paragraph/tag");
            foreach (XmlNode node in list)
            {
                def = new TagDef();
                def.load(node);
                def.type = HtmlTagTypeEnum.PARAGRAPH;
                _tagDefs.Add(def);
            }

            list = xml.SelectNodes("TAGS/boxing/tag");
            foreach (XmlNode node in list)
            {
                def = new TagDef();
                def.load(node);
                def.type = HtmlTagTypeEnum.BOX;
                _tagDefs.Add(def);
            }

            list = xml.SelectNodes("TAGS/document/tag");
            foreach (XmlNode node in list)
            {
                def = new TagDef();
                def.load(node);
                def.type = HtmlTagTypeEnum.DOCUMENT;
                _tagDefs.Add(def);
            }

            list = xml.SelectNodes("TAGS/inline/tag");
            foreach (XmlNode node in list)
            {
                def = new TagDef();
                def.load(node);
                def.type = HtmlTagTypeEnum.INLINE;
                _tagDefs.Add(def);
            }

            list = xml.SelectNodes("TAGS/other/tag");
            foreach (XmlNode node in list)
            {
                def = new TagDef();
                def.type = HtmlTagTypeEnum.UNKNOWN;
                def.load(node);
                // Among the "other" tags, only script and style get their own types.
                // createHtmlNodeAtPosition uses these types to leave text inside them unencoded.
                if (def.name == "script")
                    def.type = HtmlTagTypeEnum.SCRIPT;
                else if (def.name == "style")
                    def.type = HtmlTagTypeEnum.STYLE;

                _tagDefs.Add(def);
            }
            // Runs once, after all sections are in the table.
            _tagDefs.resolveGrouping();
        }

        private void loadEntities()
        {
            // Named references outside this table are not decoded: decodeEntities keeps them as
            // literal text such as "&foo;".
            _entities = new Hashtable();
            _entities.Add("amp", '&');
            _entities.Add("gt", '>');
            _entities.Add("lt", '<');
            _entities.Add("copy", '©');
            _entities.Add("quot", '\"');
            _entities.Add("nbsp", (char)0x00A0);
            _entities.Add("ndash", '–');
            _entities.Add("mdash", '—');
            _entities.Add("euro", '€');
            _entities.Add("permil", '‰');
            _entities.Add("bull", '•');
            _entities.Add("hellip", '…');

            _entities.Add("oslash", 'ø');
            _entities.Add("Oslash", 'Ø');
            _entities.Add("divide", '÷');
            _entities.Add("trade", '™');
            _entities.Add("times", '×');
            _entities.Add("deg", '°');
            _entities.Add("reg", '®');
            _entities.Add("plusmn", '±');
            _entities.Add("sup2", '²');
            _entities.Add("sect", '§');
            _entities.Add("pound", '£');

            _entities.Add("aacute", 'á');
            _entities.Add("Aacute", 'Á');
            _entities.Add("eacute", 'é');
            _entities.Add("Eacute", 'É');
            _entities.Add("ecaron", 'ě');
            _entities.Add("Ecaron", 'Ě');
            _entities.Add("iacute", 'í');
            _entities.Add("Iacute", 'Í');
            _entities.Add("oacute", 'ó');
            _entities.Add("ocirc", 'ô');
            _entities.Add("Oacute", 'Ó');
            _entities.Add("Ocirc", 'Ô');
            _entities.Add("uacute", 'ú');
            _entities.Add("ucirc", 'ů');
            _entities.Add("uuml", 'ü');
            _entities.Add("Uacute", 'Ú');
            _entities.Add("Ucirc", 'Ů');
            _entities.Add("Uuml", 'Ü');
            _entities.Add("yacute", 'ý');
            _entities.Add("Yacute", 'Ý');
            _entities.Add("lcaron", 'ľ');
            _entities.Add("Lcaron", 'Ľ');
            _entities.Add("lacute", 'ĺ');
            _entities.Add("Lacute", 'Ĺ');
            _entities.Add("scaron", 'š');
            _entities.Add("Scaron", 'Š');
            _entities.Add("ccaron", 'č');
            _entities.Add("Ccaron", 'Č');
            _entities.Add("dcaron", 'ď');
            _entities.Add("Dcaron", 'Ď');
            _entities.Add("tcaron", 'ť');
            _entities.Add("Tcaron", 'Ť');
            _entities.Add("zcaron", 'ž');
            _entities.Add("Zcaron", 'Ž');
            _entities.Add("racute", 'ŕ');
            _entities.Add("Racute", 'Ŕ');
            _entities.Add("rcaron", 'ř');
            _entities.Add("Rcaron", 'Ř');
            _entities.Add("ncaron", 'ň');
            _entities.Add("Ncaron", 'Ň');
        }

        /// <summary>
        /// Returns null to mean "not an entity". The caller then keeps the original text, so a
        /// real U+0000 can never be produced by decoding.
        /// </summary>
        private string decodeEntity(string entity)
        {
            string res = null;
            // The name is looked up as written, then lowercased. For example, "Aacute" finds 'Á'
            // and "AMP" finds "amp".
            if (_entities.ContainsKey(entity))
            {
                return ((char)_entities[entity]).ToString();
            }
            if (_entities.ContainsKey(entity.ToLower()))
            {
                return ((char)_entities[entity.ToLower()]).ToString();
            }

            // Numeric references are tried last. A name starting with '#' can never match the name
            // table, so the order does not change any result.
            if (isNumericEntity(entity, out res))
                return res;


            return null;
        }
        private bool isNumericEntity(string entity, out string res)
        {
            // Expects the text between '&' and ';'. For example, "#233" parses as decimal 233 and
            // gives "é", and "#x41" is read as hex 0x41 and gives "A".
            if (entity.StartsWith("#"))
            {
                string num = entity.Substring(1);
                int n = 0;
                // "#x" or "#X" starts a hexadecimal reference.
                System.Globalization.NumberStyles style = System.Globalization.NumberStyles.None;
                if (num.StartsWith("x") || num.StartsWith("X"))
                {
                    num = num.Substring(1);
                    style = System.Globalization.NumberStyles.AllowHexSpecifier;
                }
                // Zero, the surrogate range and values above 0x10FFFF are no characters, so they
                // are not an entity; a code point above 0xFFFF becomes a surrogate pair.
                if (int.TryParse(num, style, null, out n) && n > 0 && n <= 0x10FFFF && (n < 0xD800 || n > 0xDFFF))
                {
                    res = Char.ConvertFromUtf32(n);
                    return true;
                }
            }
            res = null;
            return false;
        }

        /// <summary>
        /// Detekce umístìní jednotlivých tagù v SourceCode
        /// </summary>
        /// <returns>Vrací kolekci TagPosition</returns>
        internal TagPositionList createTagPositionList()
        {
            // Each '<' is classified as a comment, CDATA section, script opening tag, ordinary tag
            // or plain text. endPos holds the index of the last character the current item
            // consumed, and the next search for '<' starts just after it.
            TagPositionList result = new TagPositionList();

            // Null or empty source leaves pos at -1, so the loop never runs and the list is empty.
            int pos = -1;
            int endPos = -1;
            if (!string.IsNullOrEmpty(_source))
                pos = _source.IndexOf('<');
            int index;

            while (pos != -1)
            {
                TagPosition tp = null;
                // The length check guarantees four characters exist, so Substring cannot throw
                // near the end of the source.
                bool isRemark = _source.Length > pos + 3 && _source.Substring(pos, 4) == "<!--";
                if (isRemark)
                {
                    index = _source.IndexOf("-->", pos + 4);
                    // For "<!--a-->" at 0, "-->" is found at 5, so endPos is 7 (the final '>'),
                    // and the inner range 4..4 is "a". An unterminated comment runs to the last
                    // character of the source.
                    endPos = index + 2;
                    if (index == -1)
                        endPos = _source.Length - 1;

                    tp = createRemarkTag(pos, endPos, pos + 4, index == -1 ? endPos : endPos - 3);
                }
                else
                {
                    // CDATA Support
                    bool isCData = _source.Length > pos + 9 && _source.Substring(pos, 9) == "<![CDATA[";
                    if (isCData)
                    {
                        // For "<![CDATA[x]]>" at 0, "]]>" is at 10, so endPos is 12 and the inner
                        // range 9..9 is "x". An unterminated section takes the rest of the source.
                        index = _source.IndexOf("]]>", pos + 9);
                        endPos = index + 2;
                        if (index == -1)
                            endPos = _source.Length - 1;

                        tp = createCDataTag(pos, endPos, pos + 9, index == -1 ? endPos : endPos - 3);
                    }
                    else
                    {
                        bool isScript = _source.Length > pos + 7 && _source.Substring(pos, 7) == "<script";
                        if (isScript)
                        {
                            // A script opening tag without any later '>' is handled as an ordinary
                            // '<' below.
                            int tagEndPos = _source.IndexOf('>', pos);
                            if (tagEndPos == -1)
                            {
                                isScript = false;
                            }
                            else
                            {
                                // Only the opening script tag is recorded. endPos is set just
                                // before "</script>", so the next search resumes there, and any
                                // '<' inside the script body is never taken for a tag. Without a
                                // closing tag the scan stops.
                                index = _source.IndexOf("</script>", tagEndPos + 1);
                                tp = createTag(pos, tagEndPos);
                                if (index > 0)
                                    endPos = index - 1;
                                else
                                    endPos = _source.Length - 1;
                            }
                        }

                        if (!isScript)
                        {
                            // A '<' that is the last character records no tag and ends the scan.
                            if (_source.Length <= pos + 1)
                            {
                                endPos = pos;
                            }
                            else
                            {
                                char nextChar = _source[pos + 1];
                                // A '<' followed by whitespace or by a character rejected by
                                // isInvalidFirstCharInTagName is left as text. For example, "a <
                                // b" records nothing.
                                if (Functions.isWhiteSpace(nextChar) || Functions.isInvalidFirstCharInTagName(nextChar))
                                {
                                    endPos = pos;
                                }
                                else
                                {
                                    // The nearest '<' or '>' after the opening bracket decides the
                                    // case. For "<b<i>", the '<' at 2 wins, so nothing is recorded
                                    // for position 0, and "<i>" is found next.
                                    index = _source.IndexOfAny(new char[] { '<', '>' }, pos + 1);

                                    // When another '<' comes before any '>', no tag is recorded
                                    // for this '<'; the next search starts at that '<'.
                                    if (index >= 0 && _source[index] == '<')
                                    {
                                        endPos = index - 1;
                                    }
                                    else
                                    {
                                        endPos = index;

                                        if (index != -1)
                                        {
                                            tp = createTag(pos, endPos);
                                        }
                                        else
                                        {
                                            tp = null;
                                            // With no '>' anywhere after it, the '<' and the rest
                                            // of the source stay text, and setting endPos to the
                                            // length ends the loop.
                                            endPos = _source.Length;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (tp != null)
                {
                    result.Add(tp);
                }

                // Once endPos reaches the last character, nothing can follow, so the loop stops
                // instead of searching past the end.
                if (endPos < _source.Length - 1)
                    pos = _source.IndexOf('<', endPos + 1);
                else
                    break;
            }

            return result;
        }

        internal TagPosition createRemarkTag(int startPos, int endPos, int internalStart, int internalEnd)
        {
            // Comments and CDATA sections are marked as both opening and closing, like
            // self-closing tags. Their inner range leaves out the delimiters.
            TagPosition tag = new TagPosition();
            tag.startPos = startPos;
            tag.endPos = endPos;
            tag.innerStart = internalStart;
            tag.innerEnd = internalEnd;
            tag.nodeType = HtmlNodeTypeEnum.REMARK;
            tag.isOpening = true;
            tag.isClosing = true;

            return tag;
        }

        internal TagPosition createCDataTag(int startPos, int endPos, int internalStart, int internalEnd)
        {
            TagPosition tag = new TagPosition();
            tag.startPos = startPos;
            tag.endPos = endPos;
            tag.innerStart = internalStart;
            tag.innerEnd = internalEnd;
            tag.nodeType = HtmlNodeTypeEnum.CDATA;
            tag.isOpening = true;
            tag.isClosing = true;

            return tag;
        }


        /// <summary>
        /// Funkce vraci info o tagu na zaklade jeho pozice a konce
        /// </summary>
        /// <param name="startPos">pozice zacatku tagu</param>
        /// <param name="endPos">pozice konce tagu</param>
        /// <returns></returns>
        internal TagPosition createTag(int startPos, int endPos)
        {
            // startPos is the '<' and endPos is the '>'. For "<br/>", the character before '>' is
            // '/', so it is both opening and closing, and the name loop stops at '/' and gives
            // "br". For "</p>" it is closing only, with the name "p".
            TagPosition tag = new TagPosition();
            tag.startPos = startPos;
            tag.endPos = endPos;
            tag.nodeType = HtmlNodeTypeEnum.TAG;
            tag.tagName = string.Empty;
            tag.isOpening = true;

            int i = tag.startPos + 1;
            if (_source[i] == '/')
            {
                tag.isOpening = false;
                tag.isClosing = true;
                i++;
            }
            else
            {
                if (_source[endPos - 1] == '/')
                {
                    tag.isOpening = true;
                    tag.isClosing = true;
                }
            }


            // The name ends at whitespace, '/' or the '>', and keeps its source case. "<?xml
            // version=...?>" therefore yields the name "?xml", which getEncoding looks for.
            while (i < endPos)
            {
                char c = _source[i];
                if (!Functions.isWhiteSpace(c)
                    && c != '/')
                {
                    tag.tagName += c.ToString();
                }
                else
                {
                    break;
                }
                i++;
            }

            // Names missing from the table get a fresh UNKNOWN definition, so tagDef is never
            // null.
            tag.tagDef = getTagDefByName(tag.tagName);
            tag.tagType = tag.tagDef.type;

            return tag;
        }

        protected HtmlNodeList createTopLevelNodes()
        {
            HtmlNodeList result = null;

            int startTagIndex = _tagPositionList.findTagByName("html");
            if (startTagIndex == -1)
                startTagIndex = _tagPositionList.findTagByName("body");

            // Index 0 means no tag precedes html or body, so nothing is built and the result stays
            // null.
            if (startTagIndex > 0)
            {
                _openedTags.Clear();
                int lastIndex = _tagPositionList[startTagIndex].startPos - 1;
                int startClosingPos = _tagPositionList[startTagIndex].startPos;

                int nextIndex = 0;
                int lastEndPos = -1;
                // Covers positions 0 up to the one before the html or body tag, with no parent
                // tag. Starting lastEndPos at -1 and ending text at startClosingPos keeps any text
                // before the first tag and just before html or body.
                result = createNodes(0, lastIndex, _tagPositionList, startTagIndex - 1, startClosingPos, null,
                    HtmlTagTypeEnum.DOCUMENT, ref nextIndex, ref lastEndPos);
            }

            return result;
        }

        protected HtmlNode createHtmlTree()
        {
            _openedTags.Clear();

            int nextIndex, lastEndPosition;
            int i = _tagPositionList.findTagByName("html");
            if (i == -1)
                i = _tagPositionList.findTagByName("body");

            // When neither html nor body exists, i is -1, and createHtmlNodeTree wraps every
            // position in a body tag that is not in the source.
            return createHtmlNodeTree(i, _tagPositionList.Count - 1, null, out nextIndex, out lastEndPosition);
        }

        /// <summary>
        /// Looks only at an XML declaration that is the first recorded tag, then at meta tags under
        /// head whose http-equiv is content-type. Encoding.GetEncoding throws for a charset name it
        /// does not know.
        /// </summary>
        protected Encoding getEncoding()
        {
            if (_tagPositionList == null)
                _tagPositionList = createTagPositionList();

            int lastEndPosition, nextIndex;
            if (_tagPositionList.Count > 0 && _tagPositionList[0].tagName == "?xml")
            {
                HtmlNode node = createHtmlNodeAtPosition(_tagPositionList[0], null);
                if (node is HtmlTag)
                {
                    HtmlTag tag = (HtmlTag)node;
                    string val = tag.getAttribute("encoding");
                    if (!string.IsNullOrEmpty(val))
                    {
                        return Encoding.GetEncoding(val);
                    }
                }
            }

            int i = _tagPositionList.findTagByName("head");

            if (i > -1)
            {
                // Parses only the head subtree to reach its meta tags. Any ids found in it are
                // registered in the current _doc.
                HtmlNode head = createHtmlNodeTree(i, _tagPositionList.Count - 1, null, out nextIndex, out lastEndPosition);
                if (head != null)
                {
                    HtmlNodeList metas = (head as HtmlTag).SelectNodesByName("meta");

                    foreach (HtmlNode n in metas)
                    {
                        HtmlTag meta = n as HtmlTag;
                        if (meta.getAttribute("http-equiv").ToLower() == "content-type")
                        {
                            string content = meta.getAttribute("content").ToLower();
                            int iChrSet = content.IndexOf("charset=");
                            if (iChrSet == -1)
                                continue;
                            // From "text/html; charset=windows-1250" (lowercased first), the text
                            // after "charset=" is "windows-1250". Anything after a later ';' would
                            // be cut off.
                            string chSet = content.Substring(iChrSet + 8, content.Length - iChrSet - 8);
                            int iSemic = chSet.IndexOf(';');
                            if (iSemic != -1)
                                chSet = chSet.Substring(0, iSemic);

                            if (!string.IsNullOrEmpty(chSet))
                            {
                                return Encoding.GetEncoding(chSet);
                            }
                        }
                    }
                }
            }


            return Encoding.UTF8;
        }

        /// <summary>
        /// Builds one node and, for a paired tag, its children, then reports through nextIndex the
        /// next position its caller should handle. For "&lt;p&gt;a&lt;/p&gt;" with positions 0 (p)
        /// and 1 (/p), if findClosingTagIndex reports index 1 with a plain result, lastEndPosition
        /// is 7 and nextIndex is 2, and createNodes adds "a" from range 3..3 as the only child.
        /// </summary>
        internal HtmlNode createHtmlNodeTree(int startingIndex, int lastIndex, TagCounters tagCounters,
            out int nextIndex, out int lastEndPosition)
        {
            TagPositionList positions = _tagPositionList;
            TagPosition tagPosition = null;
            HtmlNode result = null;

            if (_source == null)
                _source = string.Empty;

            // Index -1 asks for a made-up body spanning from position 0 to the end of the last
            // recorded tag, or to the end of the source when there are no tags.
            if (startingIndex == -1)
            {
                tagPosition = new TagPosition();
                tagPosition.innerStart = 0;
                if (lastIndex > -1)
                    tagPosition.innerEnd = positions[lastIndex].endPos;
                else
                    tagPosition.innerEnd = _source.Length - 1;
                tagPosition.endPos = -1;
                tagPosition.isClosing = false;
                tagPosition.isOpening = true;
                tagPosition.nodeType = HtmlNodeTypeEnum.TAG;
                tagPosition.startPos = -1;
                tagPosition.tagDef = _tagDefs.getBody();
                tagPosition.tagName = "body";

                result = createHtmlNodeAtPosition(tagPosition, tagCounters);
                // Marks the body as not present in the source. HtmlToXhtml reads this to decide
                // whether to write enclosing tags.
                result.wasInSource = false;
            }
            else
            {

                tagPosition = positions[startingIndex];
                result = createHtmlNodeAtPosition(tagPosition, tagCounters);
            }

            lastEndPosition = tagPosition.endPos;

            nextIndex = startingIndex + 1;
            int maxIndex = lastIndex;
            // The numeric value of the search result is carried straight over to the tag's
            // ClosingEnum by the cast below.
            ClosingTagPosition closingPos = positions.findClosingTagIndex(startingIndex, maxIndex, _openedTags);
            int closingPosition = closingPos.index;

            if (result is HtmlTag)
            {
                HtmlTag resultTag = result as HtmlTag;
                resultTag.closing = (ClosingEnum)closingPos.result;
            }

            // Uzavirajici nenalezen, neotvirani tag => nevytvarime nic jineho jen posledni text
            if (closingPosition == startingIndex && closingPosition != -1)
            {
                return result;
            }


            int startClosingPos;
            // When a closing position was found, children stop before it. When none was found,
            // they run to lastIndex, and the element's text ends where the next position begins or
            // at the end of the source.
            if (closingPosition != -1)
            {
                TagPosition cPos = positions[closingPosition];
                // For AUTO_CLOSED_WITHCHILDREN and UNCLOSED, the element ends just before the
                // position found, so that tag lies outside it. Otherwise its span includes the
                // closing tag.
                if (closingPos.result == CloseTagResult.AUTO_CLOSED_WITHCHILDREN
                    || closingPos.result == CloseTagResult.UNCLOSED)
                {
                    lastEndPosition = cPos.startPos - 1;
                }
                else
                {
                    lastEndPosition = cPos.endPos;
                }
                startClosingPos = cPos.startPos;

                // A closing position that is not this tag's own end tag is not consumed. nextIndex
                // points at it, so the caller handles it as a sibling or as an ancestor's end. A
                // matching end tag is skipped by pointing one past it.
                if (closingPosition != startingIndex &&
                    (positions[closingPosition].tagName.ToLower() != tagPosition.tagName.ToLower() || positions[closingPosition].isOpening == true
                    || closingPos.result == CloseTagResult.AUTO_CLOSED_WITHCHILDREN))
                {

                    maxIndex = closingPosition - 1;
                    nextIndex = closingPosition;
                }
                else
                {
                    maxIndex = closingPosition - 1;
                    nextIndex = closingPosition + 1;
                }
            }
            else
            {
                maxIndex = lastIndex;
                nextIndex = lastIndex + 1;
                if (lastIndex + 1 < positions.Count)
                {
                    lastEndPosition = positions[lastIndex + 1].startPos - 1;
                    startClosingPos = positions[lastIndex + 1].startPos;
                }
                else
                {
                    if (lastIndex > -1)
                        lastEndPosition = positions[lastIndex].endPos;
                    else
                        lastEndPosition = 0;
                    if (lastEndPosition < _source.Length - 1)
                        lastEndPosition = _source.Length - 1;
                    startClosingPos = lastEndPosition + 1;
                }
            }
            //obalujici HtmlNode

            if (result == null)
                return null;

            if (result is HtmlTag)
            {
                HtmlTag resultTag = result as HtmlTag;
                // When isUnpair is true, the tag returns without children and is never pushed on
                // _openedTags.
                if (resultTag.isUnpair())
                    return resultTag;

                //inner nodes
                _openedTags.Add(resultTag);
                int childNextIndex = maxIndex;
                try
                {

                    // A self-closing tag such as "<div/>" is both opening and closing, so it gets
                    // no children; an empty source gives none either.
                    if (tagPosition.isOpening && !tagPosition.isClosing && _source.Length > 0)
                    {
                        // Starts at the opening tag's '>' so the first child text begins right
                        // after it.
                        int endClosingPosition = tagPosition.endPos;
                        HtmlNodeList childs = createNodes(startingIndex + 1, lastEndPosition, positions, maxIndex, startClosingPos, resultTag, resultTag.TagDef.type, ref childNextIndex, ref endClosingPosition);
                        resultTag.ChildNodes.AddRange(childs);
                    }
                }
                finally
                {
                    _openedTags.RemoveAt(_openedTags.Count - 1);
                }
            }
            return result;
        }
        /// <summary>
        /// Funkce ze zadane kolekce tagu a rozmeru vytvori kolekci html nodu
        /// </summary>
        /// <param name="startingIndex"></param>
        /// <param name="lastEndPosition">Pozice posledniho konce bloku v predchozim tagu</param>
        /// <param name="positions">Kolekce tagu</param>
        /// <param name="maxChildIndex">Pozice posledniho podrizeneho tagu</param>
        /// <param name="startClosingPos">Pozice zacatku uzavirajiciho tagu</param>
        /// <param name="mainTag">Musi znat interni strukturu hlavniho tagu</param>
        /// <param name="mainTagType">Musi znat typ hlavniho tagu</param>
        /// <param name="nextChildIndex"></param>
        /// <param name="lastEndPos"></param>
        /// <returns></returns>
        internal HtmlNodeList createNodes(int startingIndex, int lastEndPosition, TagPositionList positions,
            int maxChildIndex, int startClosingPos,
            HtmlTag mainTag, HtmlTagTypeEnum mainTagType,
            ref int nextChildIndex, ref int lastEndPos)
        {
            HtmlNodeList nodes = new HtmlNodeList();
            // A new counter set per call counts same-named opening tags among these siblings only,
            // which gives each tag its indexInParent.
            TagCounters tagCounters = new TagCounters();
            HtmlTagTypeEnum nextTagType = HtmlTagTypeEnum.PARAGRAPH; //<- zacat tag nesmi bejt inline
            HtmlTagTypeEnum prevTagType = mainTagType;
            if (startingIndex < positions.Count)
                nextTagType = positions[startingIndex].tagType;

            // Text nodes are created from the gap between the previous item's end and the next
            // tag. Their previous and next tag types let clearWhiteSpace decide what whitespace to
            // keep.
            for (int i = startingIndex; i <= maxChildIndex; i++)
            {
                TagPosition tagPos = positions[i];
                HtmlNode node = null;
                int startTextPos = tagPos.startPos;

                // The text before this tag is followed by this tag.
                nextTagType = positions[i].tagType;

                if (startTextPos > lastEndPos + 1)
                {
                    node = createHtmlText(lastEndPos + 1, startTextPos - 1, mainTagType, prevTagType, nextTagType);
                    if (node != null)
                    {
                        nodes.Add(node);
                        node.parent = mainTag;
                    }
                }

                // A closing tag that reaches this loop had no matching opener here. It becomes a
                // lone UNOPENED node and consumes exactly one position.
                if (!tagPos.isOpening)
                {
                    node = createHtmlNodeAtPosition(positions[i], tagCounters);
                    nextChildIndex = i + 1;
                    lastEndPos = positions[i].endPos;
                }
                else
                {
                    // An opening tag builds its whole subtree. nextChildIndex and lastEndPos come
                    // back pointing past everything that subtree consumed.
                    node = createHtmlNodeTree(i, maxChildIndex, tagCounters, out nextChildIndex, out lastEndPos);
                }

                if (node != null)
                {
                    nodes.Add(node);
                    node.parent = mainTag;
                }

                // Setting i one below nextChildIndex lets the loop's increment land on the next
                // unconsumed position, skipping those taken by the subtree.
                i = nextChildIndex - 1;
                prevTagType = tagPos.tagType;
            }

            // The text after the last child, up to the start of the closing tag, is added as a
            // final text node when that span is not empty; the closing tag of the main tag follows it.
            if (lastEndPos + 1 < startClosingPos)
            {
                HtmlNode node = createHtmlText(lastEndPos + 1, startClosingPos - 1, mainTagType, prevTagType, mainTagType);
                if (node != null)
                {
                    nodes.Add(node);
                    node.parent = mainTag;
                }
            }

            return nodes;
        }

        /// <summary>
        /// Returns the first resource whose name ends with assemblyName + "." + fileName, such as
        /// "HtmlParser.HtmlTags.xml".
        /// </summary>
        protected static Stream GetEmbeddedFile(string assemblyName, string fileName)
        {
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                string[] resourceNames = assembly.GetManifestResourceNames();
                Stream stream = null;
                foreach (string resourceName in resourceNames)
                {
                    if (resourceName.EndsWith(assemblyName + "." + fileName))
                    {
                        stream = assembly.GetManifestResourceStream(resourceName);
                        if (stream != null)
                        {
                            break;
                        }
                    }
                }

                if (stream == null)
                {
                    throw new Exception("Could not locate embedded resource '" + fileName + "' in assembly '" + assembly.GetName().Name + "'");
                }
                return stream;


            }
            catch (System.Exception e)
            {
                // Every failure, including the not-found exception thrown above, is rethrown with
                // the assemblyName as a prefix. The message then begins "HtmlParser: Could not
                // locate ...".
                throw new System.Exception(assemblyName + ": " + e.Message);
            }
        }


        /// <summary>
        /// The range is inclusive at both ends. inTag, prevTagType and nextTagType are passed on
        /// for whitespace clearing and for choosing whether the text is encoded.
        /// </summary>
        protected HtmlNode createHtmlText(int startPos, int endPos, HtmlTagTypeEnum inTag, HtmlTagTypeEnum prevTagType, HtmlTagTypeEnum nextTagType)
        {
            TagPosition tp = new TagPosition();
            tp.nodeType = HtmlNodeTypeEnum.TEXT;
            tp.startPos = startPos;
            tp.endPos = endPos;
            tp.innerStart = startPos;
            tp.innerEnd = endPos;

            return createHtmlNodeAtPosition(tp, inTag, prevTagType, nextTagType, null);
        }

        internal HtmlNode createHtmlNodeAtPosition(TagPosition position, TagCounters counters)
        {
            return createHtmlNodeAtPosition(position, null, counters);
        }

        internal HtmlNode createHtmlNodeAtPosition(TagPosition position, HtmlTagTypeEnum? inTag, TagCounters counters)
        {
            return createHtmlNodeAtPosition(position, inTag, null, null, counters);
        }

        /// <summary>
        /// Returns null when a text range has nothing worth keeping, and callers skip null nodes.
        /// inTag, prevTag and nextTag are read only for TEXT positions.
        /// </summary>
        internal HtmlNode createHtmlNodeAtPosition(TagPosition position, HtmlTagTypeEnum? inTag, HtmlTagTypeEnum? prevTag, HtmlTagTypeEnum? nextTag, TagCounters counters)
        {
            HtmlNode result = null;

            switch (position.nodeType)
            {
                case HtmlNodeTypeEnum.TAG:
                    HtmlTag tag = new HtmlTag(position.tagName, position.tagType);
                    tag.TagDef = position.tagDef;
                    tag.ownerDocument = _doc;

                    // A closing tag becomes a bare UNOPENED marker with no attributes, and it is
                    // neither counted nor given an index.
                    if (position.isOpening == false)
                    {
                        tag.closing = ClosingEnum.UNOPENED;
                    }
                    else
                    {
                        if (counters != null)
                            counters.IncTag(position.tagName);

                        // Attribute values are entity-decoded right after parsing, so
                        // "a.php?x=1&amp;y=2" is stored as "a.php?x=1&y=2".
                        tag.parseAttributes(_source, position);
                        decodeEntitiesInAttributes(tag.attributes);
                        if (counters != null)
                            tag.indexInParent = counters[position.tagName.ToLower()];

                        // A tag with a non-empty id is registered with the current document.
                        string id = tag.getAttribute("id");
                        if (!string.IsNullOrEmpty(id))
                        {
                            if (_doc != null)
                                _doc.AddId(id, tag);
                        }
                    }

                    result = tag;
                    break;
                case HtmlNodeTypeEnum.REMARK:
                    int length = position.innerEnd - position.innerStart + 1;
                    result = new HtmlRemark(_source.Substring(position.innerStart, length));
                    break;
                // CDATA content becomes text without entity decoding, so "&amp;" inside it stays
                // as written.
                case HtmlNodeTypeEnum.CDATA:
                    int cdataLength = position.innerEnd - position.innerStart + 1;
                    string cdata = _source.Substring(position.innerStart, cdataLength);
                    result = new HtmlText(cdata);
                    break;
                case HtmlNodeTypeEnum.TEXT:
                    int textLength = position.innerEnd - position.innerStart + 1;
                   string rawText = _source.Substring(position.innerStart, textLength);

                    string clearedText = rawText;
                    if (_preserveWhiteSpace == false)
                        clearedText = Functions.clearWhiteSpace(rawText, inTag, prevTag, nextTag);

                    // Without PreserveWhiteSpace, any non-empty cleared text is kept. With it,
                    // text that is whitespace only, such as "\n  ", falls to the else branch and
                    // becomes an HtmlWhitespace node.
                    if (!string.IsNullOrEmpty(clearedText) && (!_preserveWhiteSpace || clearedText.Trim().Length > 0))
                    {
                        clearedText = decodeText(clearedText);
                        bool encode = true;
                        // Text inside script or style is created with encoding switched off, so
                        // characters such as '<' are written back unchanged.
                        if (inTag == HtmlTagTypeEnum.SCRIPT || inTag == HtmlTagTypeEnum.STYLE)
                            encode = false;

                        result = new HtmlText(clearedText, encode);
                    }
                    else
                    {
                        // Without PreserveWhiteSpace, text that clears to empty produces no node
                        // at all.
                        if (_preserveWhiteSpace)
                        {

                            rawText = decodeText(rawText);
                            result = new HtmlWhitespace(rawText);
                        }
                    }
                    break;
            }

            return result;
        }

        private TagDef getTagDefByName(string tagName)
        {
            // Lookup is by lowercase name, so "DIV" and "div" share one definition. An unknown
            // name gets a new definition on every call, and it is not added to the table.
            if (_tagDefs.ContainsKey(tagName.ToLower()))
                return _tagDefs[tagName.ToLower()];
            else
            {
                TagDef tagDef = new TagDef();
                tagDef.name = tagName.ToLower();
                tagDef.type = HtmlTagTypeEnum.UNKNOWN;

                return tagDef;
            }

        }

        private void decodeEntitiesInAttributes(AttributeList attributeList)
        {
            // Only values change. Attribute names are left as parsed.
            foreach (HtmlDoc.Attribute attr in attributeList.Values)
            {
                attr.value = decodeEntities(attr.value);
            }
        }

        private string decodeText(string value)
        {
            return decodeEntities(value);
        }

        private string decodeTextByEncoding(string value)
        {
            if (_encoding == Encoding.Unicode || string.IsNullOrEmpty(value))
            {
                return value;
            }

            byte[] encodedBytes = _encoding.GetBytes(value);
            byte[] unicodeBytes = Encoding.Convert(_encoding, Encoding.Unicode, encodedBytes);
            return Encoding.Unicode.GetString(unicodeBytes);
        }

        /// <summary>
        /// Dekoduje entitní kódování v celém øetìzci
        /// </summary>
        /// <param name="value">Vstupni øetìzec</param>
        /// <returns>Èistý øetìzec bez entit</returns>
        private string decodeEntities(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // Text without '&' is returned as is, skipping the character loop.
            int i = value.IndexOf('&');
            if (i == -1)
                return value;

            bool inEntity = false;
            string entity = string.Empty;
            int entityLenth = 0;

            string result = string.Empty;

            // A reference runs from '&' to ';'. For example, "a &amp; b" becomes "a & b", and
            // "&foo;" stays "&foo;" because decodeEntity returns null for it.
            for (int j = 0; j < value.Length; j++)
            {
                char c = value[j];
                if (c == '&')
                {
                    if (!inEntity)
                    {
                        inEntity = true;
                        entity = string.Empty;
                        entityLenth = 0;
                    }
                    else
                    {
                        // A second '&' emits the reference read so far as literal text and starts
                        // a new one, so "a && b" keeps both.
                        result = result + "&" + entity;
                        entity = string.Empty;
                        entityLenth = 0;
                    }
                }
                else
                {
                    if (inEntity)
                        if (c != ';')
                        {
                            entity += c.ToString();
                            entityLenth++;

                            // A reference is abandoned once it passes 10 characters or meets
                            // whitespace, '=', '-', '<' or '>'. What was read, including that
                            // character, goes out as text. In "?a=1&b=2", "&b=" is emitted
                            // unchanged and "2" follows.
                            if (entityLenth > 10 || Functions.isWhiteSpace(c) || c == '=' || c == '-' || c == '<' || c == '>')
                            {
                                result = result + "&" + entity;
                                inEntity = false; entity = string.Empty; entityLenth = 0;
                            }
                        }
                        else
                        {
                            // Only known names and valid numeric codes are replaced. Anything else
                            // is written back with its '&' and ';'.
                            string cr = decodeEntity(entity);
                            if (cr != null)
                            {
                                result += cr;
                            }
                            else
                            {
                                result = result + "&" + entity + ";";
                            }

                            inEntity = false;
                        }
                    else
                        result += c;
                }
            }

            // A reference still open at the end of the value, such as "&copy" with no ';', is kept
            // as literal text.
            if (inEntity && !string.IsNullOrEmpty(entity))
                result = result + "&" + entity;

            return result;
        }


        /// <summary>
        /// Obsahuje platny kod obsahuje "<" nebo ">" nahrazene "&lt;" nebo "&rt;"
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static bool IsHtml(string text)
        {
            string pattern = "<\\w+>|<\\w+ "; // Leading "<" and Tagname, then ">" or " " 

            // Matches "x <b>y" or "<div class=...>", but not "3 < 4" or "<br/>", since a word must
            // be followed directly by '>' or a space.
            return new Regex(pattern).IsMatch(text);
        }

        /// <summary>
        /// Vraci pole zdroju, ve srcsetu jsou vsechny mozne zdroje (ruzne rozmery) pro img oddelene carkama 
        /// </summary>
        /// <param name="srcSet"></param>
        /// <returns></returns>
        public static List<string> GetSrcSetUrls(string srcSet)
        {
            // Keeps only the URLs. For "a.jpg 1x, b.jpg 2x" the result is "a.jpg" and "b.jpg".
            List<string> urls = new List<string>();
            if (string.IsNullOrEmpty(srcSet))
                return urls;

            List<SrcsetItem> items = parseSrcset(srcSet);
            foreach (SrcsetItem item in items)
            {
                urls.Add(item.Url);
            }

            return urls;
        }

        enum SrcsetParserState
        {
            START,
            URL,
            DESCRIPTORS,
            PARENTHESIS,
        }

        class SrcsetItem
        {
            public SrcsetItem()
            { }

            public string Url { get; set; }
            /// <summary>
            /// The text after the URL up to the next comma outside parentheses, trimmed. It is left
            /// unset when no space followed the URL.
            /// </summary>
            public string RawDescriptors { get; set; }
        }

        /// <summary>
        /// A character-state machine. START skips whitespace and commas, URL collects up to a
        /// space, and DESCRIPTORS collects up to a comma. PARENTHESIS keeps commas inside "(...)"
        /// as part of the descriptor. EOF is fed once after the last character to flush any
        /// pending item.
        /// </summary>
        private static List<SrcsetItem> parseSrcset(string srcset)
        {
            List<SrcsetItem> items = new List<SrcsetItem>();
            if (srcset == null || string.IsNullOrEmpty(srcset.Trim()))
                return items;

            string urlBuffer = string.Empty;
            string descriptorBuffer = string.Empty;
            SrcsetParserState state = SrcsetParserState.START;
            int i = 0;
            SrcsetItem item = null;
            // Runs one step past the last index so that EOF is seen exactly once.
            while (i <= srcset.Length)
            {
                char c;
                if (i < srcset.Length)
                    c = srcset[i];
                else
                    c = EOF;

                i++;


                #region Parsing
                switch (state)
                {
                    case SrcsetParserState.START: // Cekame zacatek zapisu
                        if (c == EOF)
                            return items;

                        // Leading whitespace and separating commas are skipped. The first other
                        // character starts a URL.
                        if (char.IsWhiteSpace(c) || c == ',')
                        {
                            continue;
                        }
                        else
                        {
                            state = SrcsetParserState.URL;
                            urlBuffer += c.ToString();
                        }
                        break;
                    case SrcsetParserState.URL:
                        if (c == EOF)
                        {
                            if (!string.IsNullOrEmpty(urlBuffer))
                            {
                                // Sber poslednich pozustatku
                                string[] urls = urlBuffer.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string url in urls)
                                {
                                    SrcsetItem urlItem = new SrcsetItem();
                                    urlItem.Url = url;
                                    items.Add(urlItem);
                                }
                            }
                            return items;
                        }
                        else if (c == ' ')
                        {
                            // A URL ending in a comma before a space, as in "a.jpg, b.jpg", has no
                            // descriptors. It is added on its own and the scan starts a new item.
                            if (urlBuffer.EndsWith(","))
                            {
                                urlBuffer = urlBuffer.Substring(0, urlBuffer.Length - 1);
                                string[] urls = urlBuffer.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string url in urls)
                                {
                                    SrcsetItem urlItem = new SrcsetItem();
                                    urlItem.Url = url;
                                    items.Add(urlItem);
                                }

                                state = SrcsetParserState.START;
                            }
                            else
                            {
                                // A space after the URL starts its descriptors. The item is added
                                // now and receives them when a comma or EOF arrives.
                                state = SrcsetParserState.DESCRIPTORS;
                                item = new SrcsetItem();
                                items.Add(item);

                                item.Url = urlBuffer;
                            }
                            urlBuffer = string.Empty;
                            descriptorBuffer = string.Empty;
                            continue;
                        }
                        else
                        {
                            urlBuffer += c.ToString();
                        }
                        break;
                    case SrcsetParserState.DESCRIPTORS:
                        // A comma ends the descriptors only outside parentheses, which are tracked
                        // by the PARENTHESIS state.
                        if (c == ',' || c == EOF)
                        {
                            if (item != null)
                                item.RawDescriptors = descriptorBuffer.Trim();
                            item = null;

                            urlBuffer = string.Empty;
                            descriptorBuffer = string.Empty;
                            state = SrcsetParserState.START;
                        }
                        else
                        {
                            descriptorBuffer += c.ToString();

                            if (c == '(')
                            {
                                state = SrcsetParserState.PARENTHESIS;
                            }
                        }
                        break;
                    case SrcsetParserState.PARENTHESIS:
                        // Input ending inside "(...)" still stores the descriptors collected so
                        // far.
                        if (c == EOF)
                        {
                            if (item != null)
                                item.RawDescriptors = descriptorBuffer.Trim();
                        }
                        else
                        {
                            descriptorBuffer += c.ToString();
                            if (c == ')')
                            {
                                state = SrcsetParserState.DESCRIPTORS;
                            }
                        }
                        break;
                }

                #endregion Parsing

                // Any state that reaches EOF without returning stops here, so the loop ends after
                // exactly one EOF step.
                if (c == EOF)
                {
                    break;
                }
            }

            return items;
        }
    }
}
