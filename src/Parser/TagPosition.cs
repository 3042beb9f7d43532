using System.Collections.Generic;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;

namespace Quaretix.InShop.Modules.HtmlParser.Parser
{
    /// <summary>
    /// Where a tag, comment, CDATA section or text stands in the source.
    /// </summary>
    internal class TagPosition
    {
        public int startPos;
        public int endPos;
        public int innerStart;
        public int innerEnd;
        public string tagName;
        public bool isOpening;
        public bool isClosing;
        public HtmlNodeTypeEnum nodeType;
        public TagDef tagDef;
        public HtmlTagTypeEnum tagType;
    }

    /// <summary>
    /// Members and values as in ClosingEnum, which it is cast to.
    /// </summary>
    internal enum CloseTagResult
    {
        NORMAL_CLOSED,
        UNOPENED,
        SINGLE,
        AUTO_CLOSED_SINGLE,
        AUTO_CLOSED_WITHCHILDREN,
        UNCLOSED
    }

    internal class ClosingTagPosition
    {
        public int index;
        public CloseTagResult result;
    }

    internal class TagPositionList : List<TagPosition>
    {
        /// <summary>
        /// The index of the first opening tag of that name, or -1.
        /// </summary>
        public int findTagByName(string tagName)
        {
            for (int i = 0; i < Count; i++)
            {
                TagPosition tp = this[i];
                if (tp.nodeType == HtmlNodeTypeEnum.TAG && tp.isOpening && tp.tagName.ToLower() == tagName) return i;
            }
            return -1;
        }

        /// <summary>
        /// Finds what closes the opening tag at startingIndex, up to maxIndex: the tag itself when
        /// it closes itself (SINGLE) or is unpaired (AUTO_CLOSED_SINGLE), its end tag with nested
        /// tags of the same name counted (NORMAL_CLOSED), or an opening tag that its definition
        /// names as closing it (AUTO_CLOSED_WITHCHILDREN). Only tags at its own level count, not
        /// those inside its children; stray end tags are passed over. With nothing in range, and
        /// for a made-up body (-1), the index is -1. The callers bound maxIndex before the end tag
        /// of the opened tags, so none of those is in range.
        /// </summary>
        public ClosingTagPosition findClosingTagIndex(int startingIndex, int maxIndex, HtmlNodeList openedTags)
        {
            ClosingTagPosition result = new ClosingTagPosition();
            result.index = startingIndex;
            if (startingIndex >= 0)
            {
                TagPosition start = this[startingIndex];
                if (start.isClosing) result.result = CloseTagResult.SINGLE;
                else if (start.tagDef.isUnpair) result.result = CloseTagResult.AUTO_CLOSED_SINGLE;
                else
                {
                    result.index = findClosing(start, startingIndex, maxIndex, out result.result);
                }
                if (result.index != -1) return result;
            }
            result.index = -1;
            result.result = CloseTagResult.UNCLOSED;
            return result;
        }

        private int findClosing(TagPosition start, int startingIndex, int maxIndex, out CloseTagResult closing)
        {
            string name = start.tagName.ToLower();
            // the tags opened inside the children, still open
            List<TagPosition> inner = new List<TagPosition>();
            closing = CloseTagResult.AUTO_CLOSED_WITHCHILDREN;
            for (int i = startingIndex + 1; i <= maxIndex && i < Count; i++)
            {
                TagPosition tp = this[i];
                if (tp.nodeType != HtmlNodeTypeEnum.TAG) continue;
                if (tp.isOpening)
                {
                    if (tp.isClosing) continue;
                    while (inner.Count > 0 && inner[inner.Count - 1].tagDef.closedBy.Contains(tp.tagDef)) inner.RemoveAt(inner.Count - 1);
                    if (inner.Count == 0 && start.tagDef.closedBy.Contains(tp.tagDef)) return i;
                    if (!tp.tagDef.isUnpair) inner.Add(tp);
                    continue;
                }

                string closingName = tp.tagName.ToLower();
                int k = inner.Count - 1;
                while (k >= 0 && inner[k].tagName.ToLower() != closingName) k--;
                if (k >= 0)
                {
                    inner.RemoveRange(k, inner.Count - k);
                }
                else if (closingName == name)
                {
                    closing = CloseTagResult.NORMAL_CLOSED;
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Counts the tags of each name among siblings, whatever the case of the name.
    /// </summary>
    internal class TagCounters
    {
        private Dictionary<string, int> _counters = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);

        public void IncTag(string tagName)
        {
            int count;
            _counters.TryGetValue(tagName, out count);
            _counters[tagName] = count + 1;
        }

        /// <summary>
        /// The 0-based index of the last counted tag of that name.
        /// </summary>
        public int this[string tagName]
        {
            get
            {
                int count;
                _counters.TryGetValue(tagName, out count);
                return count - 1;
            }
        }
    }
}
