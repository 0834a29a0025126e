using iText.Kernel.Pdf;
using iText.Kernel.Utils;
using System.IO;

namespace PELDARIX.Utils.PDF
{
    /// <summary>
    /// Provides PDF manipulation methods using Itext
    /// </summary>
    public class PDFManipulation
    {
        /// <summary>
        /// Merges two PDFs (pdf + secondPdf)
        /// </summary>
        /// <param name="firstPdf">Original PDF.</param>
        /// <param name="secondPdf">PDF to append.</param>
        /// <returns>Merged PDF.</returns>
        public static byte[] Merge(byte[] firstPdf, byte[] secondPdf)
        {
            // Create a new memory stream to house the merged PDF
            using (MemoryStream memMergedPdf = new MemoryStream())
            {
                // Create a document in the memory stream
                PdfDocument targetDoc = new PdfDocument(new PdfWriter(memMergedPdf));

                // Create a merger using the memory stream
                PdfMerger merger = new PdfMerger(targetDoc);

                // Open the first PDF as a document using a memory stream
                PdfDocument sourceDoc = new PdfDocument(new PdfReader(new MemoryStream(firstPdf)));

                // Merge the first document into the merged document
                merger.Merge(sourceDoc, 1, sourceDoc.GetNumberOfPages());

                // Open the second PDF as a document using a memory stream
                PdfDocument secondDoc = new PdfDocument(new PdfReader(new MemoryStream(secondPdf)));

                // Merge the second document into the merged document
                merger.Merge(secondDoc, 1, secondDoc.GetNumberOfPages());

                // Close all the documents
                sourceDoc.Close();
                // Sources and target are closed explicitly because none of these documents sit in
                // a using block; the target must close before ToArray so its content is flushed.
                secondDoc.Close();
                targetDoc.Close();

                // Get the merged PDF bytes
                return memMergedPdf.ToArray();
            }
        }

        /// <summary>
        /// Exports a range of pages from contents.
        /// </summary>
        /// <param name="pdf">Stream with the PDF contents.</param>
        /// <param name="startPage">Starting page to export from (inclusive).</param>
        /// <param name="endPage">Ending page to export from (inclusive).</param>
        /// <returns>PDF contents for the selected page range.</returns>        
        public static byte[] ExportPages(byte[] pdf, int startPage, int endPage)
        {
            using (MemoryStream memExportPdf = new MemoryStream())
            {
                using (MemoryStream memSourcePdf = new MemoryStream(pdf))
                {
                    using (PdfReader pdfSourceReader = new PdfReader(memSourcePdf))
                    {
                        using (PdfDocument pdfSourceDocument = new PdfDocument(pdfSourceReader))
                        {
                            // The splitter writes straight into memExportPdf; with one page range
                            // only one writer is requested, so the stream holds a single PDF.
                            CustomPdfSplitter pdfSplitter = new CustomPdfSplitter(pdfSourceDocument, memExportPdf);

                            PageRange pageRange = new PageRange();
                            // Both ends are inclusive and 1-based, e.g. 2 and 4 export pages 2, 3
                            // and 4.
                            pageRange.AddPageSequence(startPage, endPage);

                            PdfDocument extractedDocument = pdfSplitter.ExtractPageRange(pageRange);

                            // Close everything
                            pdfSourceDocument.Close();
                            extractedDocument.Close();
                        }
                    }
                }

                // MemoryStream.ToArray still works after the stream has been closed by the writer.
                return memExportPdf.ToArray();
            }
        }

        /// <summary>
        /// Custom wrapper to assist with splitting PDF pages into its own PDF
        /// </summary>
        private class CustomPdfSplitter : PdfSplitter
        {
            MemoryStream _output;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="pdfDocument">Document to be split.</param>
            /// <param name="output">Output stream.</param>
            public CustomPdfSplitter(PdfDocument pdfDocument, MemoryStream output) : base(pdfDocument)
            {
                _output = output;
            }

            /// <summary>
            /// Every range gets a writer on the same stream; more than one range would write
            /// several PDFs into it back to back.
            /// </summary>
            protected override PdfWriter GetNextPdfWriter(PageRange documentPageRange)
            {
                return new PdfWriter(_output);
            }
        }
    }   
}
