using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Parser;
using iText.Kernel.Pdf.Canvas.Parser.Listener;
using System.Collections.Generic;
using System.IO;

namespace PELDARIX.Utils.PDF
{
    /// <summary>
    /// Provides methods for extracting text and page information from PDFs
    /// </summary>
    public class PDFExtraction
    {
        /// <summary>
        /// Extract out all text from the PDF
        /// </summary>
        /// <param name="contents">PDF to extract from.</param>
        /// <returns>All text in the PDF.</returns>
        public static string GetText(byte[] contents)
        {
            // Stays null for a PDF with no pages, rather than becoming an empty string.
            string pdfContents = null;

            using (MemoryStream memReadablePdf = new MemoryStream(contents))
            {
                using (PdfReader pdfReader = new PdfReader(memReadablePdf))
                {
                    using (PdfDocument doc = new PdfDocument(pdfReader))                    
                    {
                        int totalPages = doc.GetNumberOfPages();
                        // Page numbers in iText are 1-based and run to totalPages inclusive.
                        for (int x = 1; x <= totalPages; x++)
                        {
                            // Page texts are joined with no separator, so the last word of one
                            // page can run into the first of the next.
                            pdfContents += PdfTextExtractor.GetTextFromPage(doc.GetPage(x), new SimpleTextExtractionStrategy());
                        }
                    }
                }
            }

            return pdfContents;
        }     
        
        /// <summary>
        /// Extract out the text of each page from the PDF
        /// </summary>
        /// <param name="pdf">PDF to extract from.</param>
        /// <returns>Text of each page in the PDF.</returns>
        public static List<string> GetPageText(byte[] pdf)
        {
            List<string> retval = new List<string>();

            using (MemoryStream memReadablePdf = new MemoryStream(pdf))
            {
                using (PdfReader pdfReader = new PdfReader(memReadablePdf))
                {
                    using (PdfDocument doc = new PdfDocument(pdfReader))
                    {
                        int totalPages = doc.GetNumberOfPages();
                        for (int x = 1; x <= totalPages; x++)
                        {
                            // One entry per page in page order, so retval[0] is page 1; a PDF with
                            // no pages gives an empty list.
                            retval.Add(PdfTextExtractor.GetTextFromPage(doc.GetPage(x), new SimpleTextExtractionStrategy()));
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Gets the total number of pages from a PDF.
        /// </summary>
        /// <param name="contents">PDF file to process.</param>
        /// <returns>Number of pages.</returns>
        public static int GetPageCount(byte[] contents)
        {
            int totalPages = 0;

            using (MemoryStream memReadablePdf = new MemoryStream(contents))
            {
                using (PdfReader pdfReader = new PdfReader(memReadablePdf))
                {
                    using (PdfDocument doc = new PdfDocument(pdfReader))
                    {
                        // Only the page tree is read; no page content is parsed.
                        totalPages = doc.GetNumberOfPages();
                    }
                }
            }

            return totalPages;
        }
    }
}
