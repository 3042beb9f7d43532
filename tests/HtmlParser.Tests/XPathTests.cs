/*
 * Runs HtmlTag.SelectNodes on one page with two divs: absolute paths from the root, relative paths
 * from body with position, attribute, text and alternative conditions, and attribute steps. Select
 * turns each found node into its outerHtml, so results compare as lists of strings in document
 * order.
 */
using System.Collections.Generic;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;
using Xunit;
using Parser = Quaretix.InShop.Modules.HtmlParser.Parser.HtmlParser;

namespace HtmlParser.Tests
{
    public class XPathTests
    {
        private const string Page = "<html><body><div id=\"main\"><p>one</p><p class=\"x\">two</p><a href=\"a.html\">A</a></div><div><p>three</p></div></body></html>";

        private static List<string> Select(HtmlTag tag, string xpath)
        {
            List<string> result = new List<string>();
            foreach (HtmlNode node in tag.SelectNodes(xpath)) result.Add(node.outerHtml);
            return result;
        }

        [Fact]
        public void SelectsByAbsolutePaths()
        {
            HtmlTag body = new Parser().parse(Page).GetBodyTag();

            // An absolute path starts at html whatever tag SelectNodes is called on, and here
            // matches p in both divs.
            Assert.Equal(new[] { "<p>one</p>", "<p class=\"x\">two</p>", "<p>three</p>" }, Select(body, "/html/body/div/p"));
            Assert.Equal(new[] { "<p>one</p>", "<p class=\"x\">two</p>" }, Select(body, "/html/body/div[@id='main']/p"));
            // An id that no div has gives no nodes.
            Assert.Empty(Select(body, "/html/body/div[@id='none']/p"));

            // Putting the same id on a p in the other div must not make that div match.
            body = new Parser().parse(Page.Replace("<p>three", "<p id=\"main\">three")).GetBodyTag();
            Assert.Equal(new[] { "<p>one</p>", "<p class=\"x\">two</p>" }, Select(body, "/html/body/div[@id='main']/p"));
        }

        [Fact]
        public void SelectsByRelativePaths()
        {
            HtmlTag body = new Parser().parse(Page).GetBodyTag();

            // Position is 1-based among siblings of the same name.
            Assert.Equal(new[] { "<p class=\"x\">two</p>" }, Select(body, "div/p[2]"));
            Assert.Equal(new[] { "<p class=\"x\">two</p>" }, Select(body, "div/p[@class='x']"));
            Assert.Equal(new[] { "<a href=\"a.html\">A</a>" }, Select(body, "div[@id='main']/a"));
            // '.' compares the node's own text.
            Assert.Equal(new[] { "<p>three</p>" }, Select(body, "div/p[.='three']"));
            Assert.Equal(2, Select(body, "./div").Count);
            // Alternatives keep document order rather than grouping by name.
            Assert.Equal(new[] { "<p>one</p>", "<p class=\"x\">two</p>", "<a href=\"a.html\">A</a>", "<p>three</p>" }, Select(body, "div/p|a"));
            // An attribute step yields the attribute, written as name="value".
            Assert.Equal(new[] { "href=\"a.html\"" }, Select(body, "div/a/@href"));
            Assert.Same(body, body.SelectNodes(".")[0]);
            Assert.Empty(Select(body, "div/span"));

            HtmlTag mixed = new Parser().parse("<div><P>a</P><p>b</p></div>").GetBodyTag();
            // P and p count as the same name, so p[2] is the second of the two.
            Assert.Equal(new[] { "<p>b</p>" }, Select(mixed, "div/p[2]"));
        }

        [Fact]
        public void SelectsAnAttributeOfTheTag()
        {
            HtmlTag a = new Parser().parse(Page).GetBodyTag().SelectNodes("div/a")[0] as HtmlTag;

            // From a tag, @href alone gives exactly one Attribute node.
            Attribute href = Assert.IsType<Attribute>(Assert.Single(a.SelectNodes("@href")));
            Assert.Equal("a.html", href.value);
        }
    }
}
