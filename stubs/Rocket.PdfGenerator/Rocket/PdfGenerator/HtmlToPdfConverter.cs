// Stand-in for Rocket.PdfGenerator's HtmlToPdfConverter, PageMargins, PageSize: a renderer, so a plain stand-in; the
// "PDF" it writes is the HTML's text (tags dropped, a line per block), readable as plain text.
using System.Net;
using System.Text.RegularExpressions;

namespace Rocket.PdfGenerator;

public enum PageSize
{
    A4
}

public class PageMargins
{
    public float Top { get; set; }
    public float Bottom { get; set; }
    public float Left { get; set; }
    public float Right { get; set; }
}

public class HtmlToPdfConverter
{
    public PageSize Size { get; set; }
    public PageMargins Margins { get; set; } = new();

    /// <summary>Writes the text of the cover (when given) and of the HTML file to pdfPath.</summary>
    public void GeneratePdfFromFile(string htmlPath, string coverHtml, string pdfPath)
    {
        static string Text(string html) => WebUtility.HtmlDecode(
            Regex.Replace(Regex.Replace(html, @"<(br|/p|/div|/tr|/h\d)[^>]*>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", ""));
        string cover = string.IsNullOrEmpty(coverHtml) ? "" : Text(coverHtml) + "\f";
        File.WriteAllText(pdfPath, cover + Text(File.ReadAllText(htmlPath)));
    }
}
