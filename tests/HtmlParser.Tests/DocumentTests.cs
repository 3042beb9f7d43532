/*
 * Exercises the parsed document's public surface: charset detection from raw bytes, editing and
 * writing back a tree, text and attribute access, text search with its options, and srcset
 * splitting. Each test builds its own document with a fresh parser and checks either the resulting
 * nodes or the HTML written out, so no state is shared between tests.
 */
using System.Collections.Generic;
using System.Text;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;
using Xunit;
using Parser = Quaretix.InShop.Modules.HtmlParser.Parser.HtmlParser;

namespace HtmlParser.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Every encoding case must decode back to this text; the body's innerText is compared with
        /// it whole, so one misread byte fails the test.
        /// </summary>
        private const string Czech = "Žluťoučký kůň";

        // "Žluťoučký kůň" in windows-1250 and in iso-8859-2, written out so that the test needs
        // no code page of its own
        private static readonly byte[] Windows1250 = { 0x8E, 0x6C, 0x75, 0x9D, 0x6F, 0x75, 0xE8, 0x6B, 0xFD, 0x20, 0x6B, 0xF9, 0xF2 };
        private static readonly byte[] Iso88592 = { 0xAE, 0x6C, 0x75, 0xBB, 0x6F, 0x75, 0xE8, 0x6B, 0xFD, 0x20, 0x6B, 0xF9, 0xF2 };

        /// <summary>
        /// Wraps body bytes in an ASCII head and closing tags, so the markup reads the same under
        /// any charset and only the body bytes depend on the encoding the parser chooses.
        /// </summary>
        private static byte[] Page(string head, byte[] body)
        {
            // Appends <body> to the given head, so callers pass only what comes before the body: a
            // head with a meta, an XML declaration, or just <html>.
            List<byte> bytes = new List<byte>(Encoding.ASCII.GetBytes(head + "<body>"));
            bytes.AddRange(body);
            bytes.AddRange(Encoding.ASCII.GetBytes("</body></html>"));
            return bytes.ToArray();
        }

        [Fact]
        public void DetectsTheEncodingOfBytes()
        {
            // The charset here comes from the content of the http-equiv meta.
            byte[] page = Page("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1250\"></head>", Windows1250);
            Assert.Equal(Czech, new Parser().parse(page).GetBodyTag().innerText);

            // No meta here: the encoding in the XML declaration is what has to select iso-8859-2.
            page = Page("<?xml version=\"1.0\" encoding=\"iso-8859-2\"?><html>", Iso88592);
            Assert.Equal(Czech, new Parser().parse(page).GetBodyTag().innerText);

            // No declaration at all; the UTF-8 bytes must still decode to the same text.
            page = Page("<html>", Encoding.UTF8.GetBytes(Czech));
            Assert.Equal(Czech, new Parser().parse(page).GetBodyTag().innerText);
        }

        [Fact]
        public void EditsAParsedTree()
        {
            // No whitespace between the paragraphs, so ChildNodes[0] and [1] are the two p tags.
            HtmlTag body = new Parser().parse("<body><p>a</p><p>b</p></body>").GetBodyTag();
            HtmlTag first = (HtmlTag)body.ChildNodes[0];
            HtmlTag second = (HtmlTag)body.ChildNodes[1];

            // Each later insertion is placed relative to an existing child: the div is appended
            // last, the hr and the text go before second in call order, and the raw text goes
            // before first.
            body.AddChildTag(new HtmlTag("div", HtmlTagTypeEnum.BOX));
            body.InsertChildTag(new HtmlTag("hr", HtmlTagTypeEnum.PARAGRAPH), second);
            // Plain text is escaped on output as x &lt; y, while the raw text below is written as
            // markup.
            body.InsertTextBeforeTag("x < y", second);
            body.InsertRawTextBeforeTag("<i>z</i>", first);
            second.setAttribute("class", "c");

            // The expected order follows the calls: raw <i> before first, then first, then hr and
            // the text before second in insertion order, then the appended div; hr has no end tag.
            // Line breaks the writer adds are removed before comparing.
            Assert.Equal("<body><i>z</i><p>a</p><hr>x &lt; y<p class=\"c\">b</p><div></div></body>", body.outerHtml.Replace("\r\n", ""));
            // Inserting before a tag that is not a child of body throws IndexOutOfRangeException
            // instead of appending.
            Assert.Throws<System.IndexOutOfRangeException>(() => body.InsertChildTag(new HtmlTag("p", HtmlTagTypeEnum.PARAGRAPH), new HtmlTag("p", HtmlTagTypeEnum.PARAGRAPH)));

            // A tag whose name has no definition is written, cleaned and cloned like a known one.
            HtmlDocument doc = new Parser().parse("<p>a</p>");
            ((HtmlTag)doc.GetBodyTag().ChildNodes[0]).InsertChildTag(new HtmlTag("foo", HtmlTagTypeEnum.INLINE), null);
            doc.RemoveInvalidTags();
            // With false, the output starts at the paragraph and leaves out the body the parser
            // made up.
            Assert.Equal("<p>a<foo></foo></p>", doc.getOuterHtml(false));
            Assert.Equal("<p>a<foo></foo></p>", doc.Clone(true).getOuterHtml(false));
        }

        [Fact]
        public void GivesTextAndAttributes()
        {
            HtmlTag body = new Parser().parse("<body><style>p{}</style><p id=\"i\" class=\"c\">one <b>two</b></p><p>three<br>four</p></body>").GetBodyTag();
            HtmlTag p = (HtmlTag)body.ChildNodes[1];

            // Style content is left out of innerText, and nothing is put between the texts of
            // adjacent paragraphs or around br, so two and three run together.
            Assert.Equal("one twothreefour", body.innerText);
            Assert.Equal("one <b>two</b>", p.innerHtml);
            Assert.Equal("c", p.getAttribute("class"));
            Assert.True(p.hasAttribute("id"));
            // A missing attribute reads as an empty string, not null.
            Assert.Equal(string.Empty, p.getAttribute("title"));
            // ToString gives a TAG: prefix, the opening tag with its attributes, then the inner
            // text.
            Assert.Equal("TAG: <p id=\"i\" class=\"c\">one two", p.ToString());
            // Body fails ExistOnlySimpleTags, while the second paragraph, holding only text and a
            // br, passes.
            Assert.False(body.ExistOnlySimpleTags());
            Assert.True(((HtmlTag)body.ChildNodes[2]).ExistOnlySimpleTags());

            // Unquoted values may contain '/', and when an attribute is repeated the later value
            // is the one read.
            HtmlTag a = (HtmlTag)new Parser().parse("<a href=/x/y.html class=a class=b>z</a>").GetBodyTag().ChildNodes[0];
            Assert.Equal("/x/y.html", a.getAttribute("href"));
            Assert.Equal("b", a.getAttribute("class"));
        }

        [Fact]
        public void FindsTheFirstText()
        {
            // The word appears in the script, in a comment and in the b text; the options decide
            // which of them can be found.
            HtmlTag body = new Parser().parse("<body><script>var t=\"needle\";</script><!-- needle --><div><p>hay <b>needle</b></p></div></body>").GetBodyTag();

            // Default options skip script and comment content, so the first match is the text
            // inside b.
            HtmlNode found = body.FindFirstTextInNode("needle", new FindHtmlOptions());
            Assert.Equal("b", ((HtmlTag)found.parent).name);
            Assert.Equal("hay needle", body.innerText);

            // With SearchInScript the script text, earlier in the document, becomes the first
            // match.
            found = body.FindFirstTextInNode("needle", new FindHtmlOptions { SearchInScript = true });
            Assert.Equal("script", ((HtmlTag)found.parent).name);

            // SearchInRemark returns the comment node itself, not a text child.
            found = body.FindFirstTextInNode("needle", new FindHtmlOptions { SearchInRemark = true });
            Assert.IsType<HtmlRemark>(found);

            Assert.Null(body.FindFirstTextInNode("missing", new FindHtmlOptions()));
        }

        [Fact]
        public void SplitsSrcSets()
        {
            // Descriptors after the whitespace are dropped from each candidate.
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, Parser.GetSrcSetUrls("a.jpg 1x, b.jpg 2x"));
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, Parser.GetSrcSetUrls("a.jpg,b.jpg"));
            // A comma inside the parentheses of a descriptor does not split a candidate.
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, Parser.GetSrcSetUrls("a.jpg size(1,2), b.jpg 2x"));
            // Empty input gives an empty list, not null.
            Assert.Empty(Parser.GetSrcSetUrls(string.Empty));
        }
    }
}
