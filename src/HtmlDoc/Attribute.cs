/*
 * Holds one attribute of a tag as a node, with its name, its value and flags for a value-less
 * attribute and for encoding. It writes itself as name="value", copies itself for cloning, and
 * answers getNodeValue with its value.
 */
namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    /// <summary>
    /// An attribute of a tag. An empty attribute has no value in the source, as checked in
    /// &lt;input checked&gt;.
    /// </summary>
    public class Attribute : HtmlNode
    {
        private string _name;
        private string _value;
        private bool _empty;
        private bool _encodeValue = true;

        public Attribute(string name)
        {
            // A value-less attribute gets an empty value, so checked is written as checked="".
            _name = name;
            _value = string.Empty;
            _empty = true;
        }

        public Attribute(string name, string value)
        {
            _name = name;
            _value = value;
        }

        public string name { get { return _name; } set { _name = value; } }
        public string value { get { return _value; } set { _value = value; } }
        public bool empty { get { return _empty; } set { _empty = value; } }
        public bool encodeValue { get { return _encodeValue; } set { _encodeValue = value; } }

        protected override string getOuterHtml()
        {
            return _name + "=\"" + encodeEntities(_value, true) + "\"";
        }

        protected override HtmlNode getNew()
        {
            // The constructor sets only the name and the value, so the flags are copied here.
            Attribute result = new Attribute(_name, _value);
            result._empty = _empty;
            result._encodeValue = _encodeValue;
            return result;
        }

        internal override string getNodeValue(string nodeName)
        {
            return _value;
        }
    }
}
