namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    /// <summary>
    /// A text node. Its value is decoded; with encode it is written with &amp;, &lt; and &gt;
    /// encoded, otherwise as it is (script and style code, raw inserted markup).
    /// </summary>
    public class HtmlText : HtmlNode
    {
        private string _value;
        private bool _encode;

        public HtmlText(string value) : this(value, true)
        {
        }

        public HtmlText(string value, bool encode)
        {
            _value = value;
            _encode = encode;
        }

        public string value { get { return _value; } set { _value = value; } }

        protected override string getOuterHtml()
        {
            if (_encode) return encodeEntities(_value, false);
            else return _value;
        }

        protected override HtmlNode getNew()
        {
            return new HtmlText(_value, _encode);
        }

        public override HtmlNode FindFirstTextInNode(string textToFind, FindHtmlOptions options)
        {
            if (_value.Contains(textToFind)) return this;
            else return null;
        }

        internal override string getNodeValue(string nodeName)
        {
            return _value;
        }

        /// <summary>
        /// Copies as much of the text as the context still allows, and takes that length from it.
        /// </summary>
        internal override HtmlNode CopyFirst(HtmlDocument targetDoc, HtmlNode parentNode, CopyFirstContext context)
        {
            HtmlText result = (HtmlText)base.CopyFirst(targetDoc, parentNode, context);
            if (result._value.Length > context.remainingLength) result._value = result._value.Substring(0, context.remainingLength);
            context.remainingLength -= result._value.Length;
            return result;
        }
    }

    /// <summary>
    /// A comment, written as &lt;!--value--&gt;.
    /// </summary>
    public class HtmlRemark : HtmlText
    {
        public HtmlRemark(string value) : base(value, false)
        {
        }

        protected override string getOuterHtml()
        {
            return "<!--" + value + "-->";
        }

        protected override HtmlNode getNew()
        {
            return new HtmlRemark(value);
        }
    }

    /// <summary>
    /// Whitespace kept between nodes when the parser preserves it; written as it is.
    /// </summary>
    public class HtmlWhitespace : HtmlText
    {
        public HtmlWhitespace(string value) : base(value, false)
        {
        }

        protected override HtmlNode getNew()
        {
            return new HtmlWhitespace(value);
        }
    }
}
