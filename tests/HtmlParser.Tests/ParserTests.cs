/*
 * Checks how the parser builds a tree from loose HTML and writes it back: implicit closing of p,
 * li, td and tr, unpaired and self-closed tags, nodes before html, a made-up body for fragments,
 * comments, CDATA and script, entity decoding, stray end tags and whitespace handling. Parse uses
 * a fresh parser for each call, and Tags keeps only the tag children of a node, dropping text,
 * comments and whitespace, so counts refer to elements alone.
 */
using System.Collections.Generic;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;
using Parser = Quaretix.InShop.Modules.HtmlParser.Parser.HtmlParser;
using Xunit;

namespace HtmlParser.Tests
{
    public class ParserTests
    {
        internal static HtmlDocument Parse(string source)
        {
            return new Parser().parse(source);
        }

        /// <summary>
        /// The node is cast to HtmlTag, so passing a text node throws; callers pass rootNode or
        /// tags.
        /// </summary>
        internal static List<HtmlTag> Tags(HtmlNode node)
        {
            List<HtmlTag> tags = new List<HtmlTag>();
            foreach (HtmlNode child in ((HtmlTag)node).ChildNodes)
            {
                if (child is HtmlTag) tags.Add((HtmlTag)child);
            }
            return tags;
        }

        [Fact]
        public void ParsesAndWritesADocument()
        {
            // Round trip: on output the only change is quotes around the unquoted class value,
            // once the line breaks the writer adds are removed.
            string source = "<html><head><title>T</title></head><body><p class=x>Hello <b>world</b> &amp; you</p></body></html>";
            HtmlDocument doc = Parse(source);

            // When html is in the source, rootNode is that html tag itself.
            Assert.Equal("html", ((HtmlTag)doc.rootNode).name);
            Assert.Equal("Hello world & you", doc.GetBodyTag().innerText);
            Assert.Equal(source.Replace("class=x", "class=\"x\""), doc.getOuterHtml(true).Replace("\r\n", ""));
        }

        [Fact]
        public void ClosesTagsImplicitly()
        {
            // A new li closes the previous one, so both items are children of the single ul rather
            // than nested.
            List<HtmlTag> ul = Tags(Parse("<ul><li>one<li>two</ul>").rootNode);
            Assert.Single(ul);
            Assert.Equal(2, Tags(ul[0]).Count);

            // A second p closes the first instead of nesting, so the first holds only a.
            List<HtmlTag> ps = Tags(Parse("<p>a<p>b").rootNode);
            Assert.Equal(new[] { "p", "p" }, ps.ConvertAll(t => t.name));
            Assert.Equal("a", ps[0].innerText);

            // A div also closes an open p, so the two end up as siblings.
            List<HtmlTag> pDiv = Tags(Parse("<p>a<div>b</div>").rootNode);
            Assert.Equal(new[] { "p", "div" }, pDiv.ConvertAll(t => t.name));

            // td closes td and tr closes tr: Tags(...)[0] is the table, whose first row holds
            // cells 1 and 2 and whose second holds 3.
            List<HtmlTag> rows = Tags(Tags(Parse("<table><tr><td>1<td>2<tr><td>3</table>").rootNode)[0]);
            Assert.Equal(2, rows.Count);
            Assert.Equal(2, Tags(rows[0]).Count);
            Assert.Single(Tags(rows[1]));

            // The inner list ends at its own </ul>, so the li after it belongs to the outer list;
            // the first item holds the inner ul and the second holds c.
            List<HtmlTag> items = Tags(Tags(Parse("<ul><li>a<ul><li>b</ul><li>c</ul>").rootNode)[0]);
            Assert.Equal(2, items.Count);
            Assert.Equal("ul", Tags(items[0])[0].name);
            Assert.Equal("c", items[1].innerText);
        }

        [Fact]
        public void UnpairedAndSelfClosedTagsGetNoChildren()
        {
            // A tag unpaired by definition, one with an attribute, and two self-closed forms,
            // including div, which normally takes children.
            foreach (string tag in new[] { "<br>", "<img src=a.png>", "<br/>", "<div/>" })
            {
                HtmlTag body = (HtmlTag)Parse("<p>" + tag + "text</p>").rootNode;
                HtmlTag p = Tags(body)[0];
                // The tag gets no children and the following text stays its sibling: p holds
                // exactly the tag and the text.
                Assert.Empty(Tags(p)[0].ChildNodes);
                Assert.Equal(2, p.ChildNodes.Count);
            }
        }

        [Fact]
        public void KeepsTopLevelNodesBeforeHtml()
        {
            HtmlDocument doc = Parse("<!DOCTYPE html><!-- c --><html><body>x</body></html>");

            // Two top-level nodes, the doctype and then the comment; the html element is not among
            // them.
            Assert.Equal(2, doc.TopLevelNodes.Count);
            Assert.IsType<HtmlRemark>(doc.TopLevelNodes[1]);
            Assert.StartsWith("<!DOCTYPE html>", doc.getOuterHtml(true));
            Assert.Contains("<!-- c -->", doc.getOuterHtml(true));
        }

        [Fact]
        public void MakesUpABodyForAFragment()
        {
            // No html or body in the source, so the parser supplies a body marked as not coming
            // from the source.
            HtmlDocument doc = Parse("<p>a</p><p>b</p>");

            Assert.False(doc.rootNode.wasInSource);
            // Top-level siblings are written with CRLF between them.
            Assert.Equal("<p>a</p>\r\n<p>b</p>", doc.getOuterHtml(false));
            // A '<' followed by a space is kept as text and escaped on output.
            Assert.Equal("a &lt; b", Parse("a < b").getOuterHtml(false));
        }

        [Fact]
        public void KeepsCommentsCDataAndScript()
        {
            Assert.Equal("<!-- note -->", Parse("<!-- note -->").getOuterHtml(false));
            // An unterminated comment is written with --> appended directly after its text.
            Assert.Equal("<!-- open-->", Parse("<!-- open").getOuterHtml(false));

            // CDATA becomes a plain text child whose value stays unescaped.
            HtmlText cdata = (HtmlText)((HtmlTag)Parse("<![CDATA[x < y]]>").rootNode).ChildNodes[0];
            Assert.Equal("x < y", cdata.value);

            // Script content is not parsed as markup, so a<b is neither a tag nor escaped.
            Assert.Equal("<script>if(a<b)x();</script>", Parse("<script>if(a<b)x();</script>").getOuterHtml(false));
        }

        [Fact]
        public void DecodesEntities()
        {
            HtmlTag body = (HtmlTag)Parse("<p>&amp; &lt; &nbsp; &#65; &#x27; &#128512; &#55296; a && b &Aacute; &copy; &foo; ?x=1&y=2 a<b <i>c</i></p>").rootNode;

            // Named and numeric references are decoded, 128512 into a character above U+FFFF; the
            // lone surrogate 55296, the unknown &foo;, ampersands not forming a reference, and a<b
            // stay as written.
            Assert.Equal("& < \u00a0 A ' \U0001F600 &#55296; a && b Á © &foo; ?x=1&y=2 a<b c", body.innerText);
            // The i after the text is still parsed as an element inside p.
            Assert.Equal("i", Tags(Tags(body)[0])[0].name);
        }

        [Fact]
        public void KeepsAStrayClosingTag()
        {
            HtmlDocument doc = Parse("<p>a</b>c</p>");
            // The unmatched </b> is kept as a tag node inside p, between the two texts.
            HtmlTag stray = Tags(Tags(doc.rootNode)[0])[0];

            // Its ToString starts with ERR TAG, and the document is written back unchanged.
            Assert.StartsWith("ERR TAG: </b>", stray.ToString());
            Assert.Equal("<p>a</b>c</p>", doc.getOuterHtml(false));
        }

        [Fact]
        public void PreservesOrClearsWhitespace()
        {
            // Whitespace-only text between block tags, and a run of spaces inside text.
            string source = "<div>\n  <p>a   b</p>\n</div>";
            Parser parser = new Parser();

            HtmlTag div = Tags(parser.parse(source).rootNode)[0];
            // By default the whitespace-only text around p is dropped, leaving p as the only
            // child, and the inner run shrinks to one space.
            Assert.Single(div.ChildNodes);
            Assert.Equal("a b", div.innerText);
            // Between inline tags a run becomes one space; at the start and end of p it is
            // dropped.
            Assert.Equal("<p><b>a</b> <i>b</i></p>", parser.parse("<p> <b>a</b>  <i>b</i> </p>").getOuterHtml(false));
            // The spaces on both sides of the inline img are kept.
            Assert.Equal("<p>a <img src=\"x.png\"> b</p>", parser.parse("<p>a <img src=x.png> b</p>").getOuterHtml(false));
            Assert.Equal("<div></div>a <img src=\"x.png\">", parser.parse("<div></div>a <img src=x.png>").getOuterHtml(false));

            // With PreserveWhiteSpace the same parser keeps whitespace-only text as HtmlWhitespace
            // nodes and writes the source back unchanged.
            parser.PreserveWhiteSpace = true;
            div = Tags(parser.parse(source).rootNode)[0];
            Assert.IsType<HtmlWhitespace>(div.ChildNodes[0]);
            Assert.Equal(source, parser.parse(source).getOuterHtml(false));
        }
    }
}
