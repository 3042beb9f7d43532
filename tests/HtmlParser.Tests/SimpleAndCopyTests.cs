/*
 * Covers reduced output: simple HTML written as plain text, cloning through an allow list of tags
 * and attributes, copying the first characters of text, removing invalid tags and collecting tag
 * names. Each test parses its own document.
 */
using System.Collections.Generic;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;
using Xunit;
using Parser = Quaretix.InShop.Modules.HtmlParser.Parser.HtmlParser;

namespace HtmlParser.Tests
{
    public class SimpleAndCopyTests
    {
        [Fact]
        public void WritesASimpleDocumentAsText()
        {
            string source = "<p>Hello</p><p>World<br>again</p>";
            // With the flag set, paragraphs and br without attributes count as simple, and
            // HtmlToXhtml then writes plain text with CRLF before each paragraph and line break.
            Assert.True(new Parser().parse(source, true).IsSimpleHtml);
            Assert.Equal("\r\nHello\r\nWorld\r\nagain", new Parser().HtmlToXhtml(source, true));

            // One attribute on p makes the document not simple; a div is written as markup.
            Assert.False(new Parser().parse("<p class=x>Hello</p>", true).IsSimpleHtml);
            Assert.Equal("<div>Hello</div>", new Parser().HtmlToXhtml("<div>Hello</div>", true));
        }

        [Fact]
        public void ClonesASimplifiedDocument()
        {
            SimpleHtmlOptions options = new SimpleHtmlOptions();
            // Each allowed tag maps to its allowed attributes; an empty array keeps none.
            options.AllowedTags.Add("p", new string[0]);
            options.AllowedTags.Add("strong", new string[0]);
            options.AllowedTags.Add("a", new[] { "href" });
            options.ForbiddenTags.Add("script");
            HtmlDocument doc = new Parser().parse("<div><p style=\"x\">Hi <a href=\"u\" onclick=\"y\">l</a><script>s()</script><font>f</font></p></div>");

            // div is left out but its content kept, style and onclick go, the forbidden script
            // goes with its content, and the unlisted font is replaced by its text.
            Assert.Equal("<p>Hi <a href=\"u\">l</a>f</p>", doc.CloneSimple(options).getOuterHtml(false));
        }

        [Fact]
        public void CopiesTheBeginning()
        {
            HtmlDocument doc = new Parser().parse("<p>Hello <b>world</b></p><p>more</p>");

            // CopyFirst counts text characters: 5 ends at Hello and leaves out the space and b,
            // while 8 cuts inside b and keeps b around wo.
            HtmlDocument copy = doc.CopyFirst(5);
            Assert.Equal("<p>Hello</p>", copy.getOuterHtml(copy.rootNode.wasInSource));
            Assert.Equal("<p>Hello <b>wo</b></p>", doc.CopyFirst(8).getOuterHtml(false));
            // Copying leaves the source document unchanged.
            Assert.Equal("<p>Hello <b>world</b></p>\r\n<p>more</p>", doc.getOuterHtml(false));
        }

        [Fact]
        public void RemovesInvalidTags()
        {
            foreach (bool preserveWhiteSpace in new[] { false, true })
            {
                // Run with and without whitespace kept, and both must give the same result: the
                // stray </b> and the empty h2 go, while p stays.
                HtmlDocument doc = new Parser { PreserveWhiteSpace = preserveWhiteSpace }.parse("<div>a</b><h2></h2><p>b</p></div>");
                doc.RemoveInvalidTags();

                Assert.Equal("<div>a<p>b</p></div>", doc.getOuterHtml(false));
            }
        }

        [Fact]
        public void GivesTheTagNames()
        {
            HashSet<string> names = new Parser().parse("<div><p>a</p><p>b</p></div>").GetTagNames();

            Assert.Equal(new HashSet<string> { "div", "p" }, names);
        }
    }
}
