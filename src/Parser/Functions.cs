using System;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;

namespace Quaretix.InShop.Modules.HtmlParser.Parser
{
    internal static class Functions
    {
        internal static bool isWhiteSpace(char c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f';
        }

        /// <summary>
        /// A tag name starts with a letter; '/', '!' and '?' start end tags and declarations.
        /// </summary>
        internal static bool isInvalidFirstCharInTagName(char c)
        {
            return !(char.IsLetter(c) || c == '/' || c == '!' || c == '?');
        }

        /// <summary>
        /// Runs of whitespace become one space, dropped at the start when the previous node is not
        /// inline and at the end when the next is not; script and style code stays as it is.
        /// </summary>
        internal static string clearWhiteSpace(string text, HtmlTagTypeEnum? inTag, HtmlTagTypeEnum? prevTag, HtmlTagTypeEnum? nextTag)
        {
            if (inTag == HtmlTagTypeEnum.SCRIPT || inTag == HtmlTagTypeEnum.STYLE) return text;
            string result = string.Empty;
            bool space = false;
            foreach (char c in text)
            {
                if (isWhiteSpace(c))
                {
                    space = true;
                    continue;
                }
                if (space && (result.Length > 0 || prevTag == HtmlTagTypeEnum.INLINE)) result += " ";
                result += c;
                space = false;
            }
            if (space && nextTag == HtmlTagTypeEnum.INLINE && (result.Length > 0 || prevTag == HtmlTagTypeEnum.INLINE)) result += " ";
            return result;
        }

        internal static int IndexInArray(string[] array, string value)
        {
            return Array.IndexOf(array, value);
        }
    }
}
