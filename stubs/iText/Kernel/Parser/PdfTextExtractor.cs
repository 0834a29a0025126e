// Stand-in for iText 7's text extraction (not served by the package registry): page text in reading
// order through PdfPig.
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Parser.Listener;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace iText.Kernel.Pdf.Canvas.Parser
{
    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfPage page, SimpleTextExtractionStrategy strategy)
        {
            return ContentOrderTextExtractor.GetText(page.Document.TextDocument.GetPage(page.Number));
        }
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser.Listener
{
    /// <summary>
    /// Text in the order it is drawn, lines separated by line breaks.
    /// </summary>
    public class SimpleTextExtractionStrategy
    {
    }
}
