using System.Collections.Generic;

namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    /// <summary>
    /// What HtmlToXhtml and strict cloning change. The defaults give XHTML 1.0 Strict.
    /// </summary>
    public class XhtmlOptions
    {
        public bool ReplaceOldFormattingTags { get; set; } = true;
        public bool RemoveImgBorder { get; set; } = true;
        public bool RemoveImgName { get; set; } = true;
        public bool RemovePAlign { get; set; } = true;
        public bool UseInlineStyles { get; set; } = true;
        public bool AddAltToImg { get; set; } = true;
        public bool RemoveInvalidAttributes { get; set; } = true;
        public bool OmitUnopenedClosingTags { get; set; } = true;
        public bool RemoveBaseDomain { get; set; }
        public string BaseDomain { get; set; } = string.Empty;
        public string Host { get; set; } = string.Empty;

        /// <summary>
        /// True when a Host is set that differs from BaseDomain.
        /// </summary>
        public bool HostDifferBaseDomain
        {
            get { return !string.IsNullOrEmpty(Host) && Host.ToLower() != BaseDomain.ToLower(); }
        }
    }

    /// <summary>
    /// What HtmlDocument.CloneSimple keeps: the allowed tags with their allowed attributes, and
    /// the forbidden tags, which go with their content.
    /// </summary>
    public class SimpleHtmlOptions
    {
        public Dictionary<string, string[]> AllowedTags { get; set; } = new Dictionary<string, string[]>();
        public List<string> ForbiddenTags { get; set; } = new List<string>();
        public bool ReplaceOldFormattingTags { get; set; }
        public bool RemoveImgBorder { get; set; }
        public bool RemoveImgName { get; set; }

        public bool IsTagAllowed(string tagName)
        {
            return AllowedTags.ContainsKey(tagName.ToLower());
        }

        public bool IsTagForbidden(string tagName)
        {
            return ForbiddenTags.Contains(tagName.ToLower());
        }
    }

    public class FindHtmlOptions
    {
        public bool SearchInScript { get; set; }
        public bool SearchInRemark { get; set; }
    }

    internal class CopyFirstContext
    {
        // The length of text that may still be copied.
        internal int remainingLength;
    }
}
