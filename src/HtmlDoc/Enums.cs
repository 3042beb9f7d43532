namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    public enum HtmlTagTypeEnum
    {
        UNKNOWN,
        PARAGRAPH,
        BOX,
        DOCUMENT,
        INLINE,
        SCRIPT,
        STYLE
    }

    public enum HtmlNodeTypeEnum
    {
        TAG,
        TEXT,
        REMARK,
        CDATA
    }

    /// <summary>
    /// How a tag was closed in the source. The parser casts CloseTagResult to it, so both keep the
    /// same members in the same order.
    /// </summary>
    public enum ClosingEnum
    {
        NORMAL_CLOSED,
        UNOPENED,
        SINGLE,
        AUTO_CLOSED_SINGLE,
        AUTO_CLOSED_WITHCHILDREN,
        UNCLOSED
    }
}
