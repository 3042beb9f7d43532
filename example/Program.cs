using System;
using System.IO;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;
using Quaretix.InShop.Modules.HtmlParser.Parser;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- FILE [XPATH]: prints the XHTML of an HTML file or, with an
    /// XPath, the nodes that the body tag's SelectNodes gives.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: FILE [XPATH]");
                return 1;
            }
            string source = File.ReadAllText(args[0]);
            HtmlParser parser = new HtmlParser();
            if (args.Length < 2)
            {
                Console.WriteLine(parser.HtmlToXhtml(source, false));
                return 0;
            }
            HtmlTag body = parser.parse(source).GetBodyTag();
            foreach (HtmlNode node in body.SelectNodes(args[1]))
            {
                Console.WriteLine(node.outerHtml);
            }
            return 0;
        }
    }
}
