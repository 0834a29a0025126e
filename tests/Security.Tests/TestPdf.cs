/*
 * Builds PDF bytes in memory with PdfPig, one A4 page for each given string, each page showing its
 * text once in 12-point Helvetica.
 */
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Security.Tests
{
    /// <summary>
    /// Makes test PDFs with one line of text a page.
    /// </summary>
    static class TestPdf
    {
        public static byte[] Make(params string[] pageTexts)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            // The font is registered once and shared by every page.
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (string text in pageTexts)
            {
                // The baseline starts at (72, 720) points: one inch from the left edge and 122
                // points below the top of an 842-point-high A4 page.
                builder.AddPage(PageSize.A4).AddText(text, 12, new PdfPoint(72, 720), font);
            }
            return builder.Build();
        }
    }
}
