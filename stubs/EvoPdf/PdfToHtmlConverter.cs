// Stand-in for the EvoPdf PDF to HTML converter library, which no package registry here serves.
// It has only the members that src/Program.cs calls and hands the real work, reading the PDF's
// pages and words, to the served package PdfPig.
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using UglyToad.PdfPig;

namespace EvoPdf.PdfToHtml
{
    public class PdfPageHtml
    {
        public string Html { get; set; }
    }

    public class PdfToHtmlConverter
    {
        public PdfPageHtml[] ConvertPdfPagesToHtml(string pdfFile)
        {
            var pages = new List<PdfPageHtml>();
            using (var document = PdfDocument.Open(pdfFile))
            {
                foreach (var page in document.GetPages())
                {
                    var html = new StringBuilder();
                    html.AppendLine("<!-- Page " + page.Number + " -->");
                    html.AppendFormat(CultureInfo.InvariantCulture, "<html><body style=\"position:relative;width:{0}pt;height:{1}pt\">", page.Width, page.Height).AppendLine();
                    foreach (var word in page.GetWords())
                    {
                        html.AppendFormat(CultureInfo.InvariantCulture, "<span style=\"position:absolute;left:{0}pt;top:{1}pt\">{2}</span>", word.BoundingBox.Left, page.Height - word.BoundingBox.Top, WebUtility.HtmlEncode(word.Text)).AppendLine();
                    }
                    html.AppendLine("</body></html>");
                    pages.Add(new PdfPageHtml { Html = html.ToString() });
                }
            }
            return pages.ToArray();
        }
    }
}
