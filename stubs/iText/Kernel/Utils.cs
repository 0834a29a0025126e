// Stand-in for iText 7's iText.Kernel.Utils (not served by the package registry): page merging and
// splitting through PDFsharp's page import.
using System.Collections.Generic;
using System.IO;
using iText.Kernel.Pdf;

namespace iText.Kernel.Utils
{
    public class PdfMerger
    {
        readonly PdfDocument _target;

        public PdfMerger(PdfDocument target)
        {
            _target = target;
        }

        /// <summary>
        /// Appends pages fromPage to toPage (1-based, both inclusive) of source to the target.
        /// </summary>
        public PdfMerger Merge(PdfDocument source, int fromPage, int toPage)
        {
            for (int page = fromPage; page <= toPage; page++)
            {
                _target.Document.AddPage(source.Document.Pages[page - 1]);
            }
            return this;
        }
    }

    /// <summary>
    /// 1-based page numbers, in the order they were added.
    /// </summary>
    public class PageRange
    {
        internal readonly List<int> Pages = new List<int>();

        public PageRange AddPageSequence(int startPageNumber, int endPageNumber)
        {
            for (int page = startPageNumber; page <= endPageNumber; page++)
            {
                Pages.Add(page);
            }
            return this;
        }
    }

    public class PdfSplitter
    {
        readonly PdfDocument _document;

        public PdfSplitter(PdfDocument pdfDocument)
        {
            _document = pdfDocument;
        }

        protected virtual PdfWriter GetNextPdfWriter(PageRange documentPageRange)
        {
            return new PdfWriter(new MemoryStream());
        }

        /// <summary>
        /// Copies the range's pages into a new document on the writer that GetNextPdfWriter gives;
        /// closing that document writes it.
        /// </summary>
        public PdfDocument ExtractPageRange(PageRange pageRange)
        {
            PdfDocument result = new PdfDocument(GetNextPdfWriter(pageRange));
            foreach (int page in pageRange.Pages)
            {
                result.Document.AddPage(_document.Document.Pages[page - 1]);
            }
            return result;
        }
    }
}
