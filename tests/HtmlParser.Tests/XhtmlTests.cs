/*
 * Converts HTML to XHTML with HtmlToXhtml and checks the exact string and, where noted, that
 * System.Xml can load it. Cases cover upper-case old markup, a whole page with declaration,
 * doctype and meta charset, moving styles into attributes, body-only output, removing a base
 * domain from links, and options that switch conversions off.
 */
using System.IO;
using System.Xml;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;
using Xunit;
using Parser = Quaretix.InShop.Modules.HtmlParser.Parser.HtmlParser;

namespace HtmlParser.Tests
{
    public class XhtmlTests
    {
        private const string Doctype = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\">";

        private static XmlDocument Load(string xhtml)
        {
            // DTD processing is set to ignore so the doctype in the output does not stop or slow
            // the load.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            // Whitespace is kept so the body's InnerXml matches what the converter wrote.
            XmlDocument xml = new XmlDocument { PreserveWhitespace = true };
            xml.Load(XmlReader.Create(new StringReader(xhtml), settings));
            return xml;
        }

        [Fact]
        public void ConvertsOldHtmlToStrictXhtml()
        {
            // Upper-case names, unquoted values, unclosed BR, IMG and INPUT, and a P left open
            // before </BODY>.
            string xhtml = new Parser().HtmlToXhtml("<HTML><BODY><P ALIGN=center>a<BR>b<IMG SRC=x.png BORDER=0 NAME=n><INPUT TYPE=checkbox CHECKED></BODY></HTML>", false);

            // Names are lower-cased, values quoted, empty elements closed with ' />', align turned
            // into a style, border into border-width, name removed, an empty alt added, and
            // checked given its own name as value.
            Assert.Equal("<html><body><p style=\"text-align: center;\">a<br />b<img src=\"x.png\" style=\"border-width: 0px;\" alt=\"\" />"
                + "<input type=\"checkbox\" checked=\"checked\" /></p></body></html>", xhtml);
            // The output must be well-formed XML.
            new XmlDocument().LoadXml(xhtml);
        }

        [Fact]
        public void ConvertsAWholePage()
        {
            // The meta declares windows-1250 while the XML declaration says utf-8.
            string source = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Doctype + "\n<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1250\"><title>T</title></head>\n<body>"
                + "<font color=\"red\" face=\"Arial\" size=\"+1\">f</font> <b>b</b> <i>i</i> <u>u</u> <span style=\"font-weight: bold\">s</span></span>\n"
                + "<center>c</center><ul><li>one<li>two</ul><p></body></html>";
            HtmlDocument doc = new Parser().parse(source);
            string xhtml = new Parser().HtmlToXhtml(source, false);

            // The declaration is written with a space before ?> and the doctype is kept.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + Doctype + "\n", xhtml);
            XmlNode body = Load(xhtml).DocumentElement.LastChild;
            // font becomes a styled span with size +1 as large, b and i become strong and em, u
            // and the bold span become a styled span and strong, center becomes a div, li get end
            // tags, the empty p is self-closed and the stray </span> is dropped.
            Assert.Equal("<span style=\"color: red; font-family: Arial; font-size: large;\">f</span> <strong>b</strong> <em>i</em> "
                + "<span style=\"text-decoration: underline;\">u</span> <strong>s</strong><div style=\"text-align: center;\">c</div>"
                + "<ul><li>one</li><li>two</li></ul><p />", body.InnerXml.Replace("\n", ""));
            // The meta charset is rewritten to the WebName of the encoding found by the parser.
            Assert.Contains("content=\"text/html; charset=" + doc.encoding.WebName + "\" />", xhtml);
        }

        [Fact]
        public void MovesStylesToAttributesWithoutInlineStyles()
        {
            // Without inline styles, width and height move from style into attributes, bgcolor is
            // dropped and the align of p is removed.
            XhtmlOptions options = new XhtmlOptions { UseInlineStyles = false };
            string xhtml = new Parser().HtmlToXhtml("<table style=\"width: 200px; height: 50px\" bgcolor=red><tr><td align=right>1</td></tr></table><p align=center>p</p>", options, false);

            Assert.Equal("<table width=\"200\" height=\"50\"><tr><td align=\"right\">1</td></tr></table>\r\n<p>p</p>", xhtml);
        }

        [Fact]
        public void GivesOnlyTheBody()
        {
            // The last argument set to true returns only the body's content.
            Assert.Equal("<p>a</p>", new Parser().HtmlToXhtml("<html><head><title>T</title></head><body><p>a</p></body></html>", null, false, true));
        }

        [Fact]
        public void RemovesTheBaseDomainFromLinks()
        {
            XhtmlOptions options = new XhtmlOptions { RemoveBaseDomain = true, BaseDomain = "http://www.shop.test/" };
            string source = "<a href=\"http://www.shop.test/a.html\">a</a><img src=\"http://shop.test/b.png\" alt=\"b\"><a href=\"http://other.test/c.html\">c</a>";

            // Only the link on the exact base domain becomes relative; the image on a host without
            // www and the link elsewhere stay absolute.
            Assert.Equal("<a href=\"a.html\">a</a><img src=\"http://shop.test/b.png\" alt=\"b\" /><a href=\"http://other.test/c.html\">c</a>",
                new Parser().HtmlToXhtml(source, options, false).Replace("\r\n", ""));

            // With Host set, that host is removed too, so the image becomes relative.
            options.Host = "http://shop.test/";
            Assert.Equal("<a href=\"a.html\">a</a><img src=\"b.png\" alt=\"b\" /><a href=\"http://other.test/c.html\">c</a>",
                new Parser().HtmlToXhtml(source, options, false).Replace("\r\n", ""));
        }

        [Fact]
        public void LeavesWhatTheOptionsTurnOff()
        {
            XhtmlOptions options = new XhtmlOptions
            {
                ReplaceOldFormattingTags = false, RemoveImgBorder = false, RemoveImgName = false, RemovePAlign = false,
                AddAltToImg = false, RemoveInvalidAttributes = false, OmitUnopenedClosingTags = false
            };
            string xhtml = new Parser().HtmlToXhtml("<p align=center><b>b</b><img src=x.png border=0 name=n></span></p>", options, false);

            // b, align, border and name all stay, no alt is added and the stray </span> is kept;
            // only quoting and self-closing are still applied.
            Assert.Equal("<p align=\"center\"><b>b</b><img src=\"x.png\" border=\"0\" name=\"n\" /></span></p>", xhtml);
        }
    }
}
