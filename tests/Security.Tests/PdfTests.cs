/*
 * Tests the PDF helpers for encryption, text extraction, merging and page export on documents made
 * by TestPdf, using PdfPig to read the results back. No shared fixture is needed.
 */
using System;
using System.Collections.Generic;
using PELDARIX.Utils.PDF;
using Xunit;
using PigDocument = UglyToad.PdfPig.PdfDocument;
using ParsingOptions = UglyToad.PdfPig.ParsingOptions;

namespace Security.Tests
{
    public class PdfTests
    {
        [Fact]
        public void EncryptOpensOnlyWithAPassword()
        {
            // The arguments are the document, the owner password and the user password. Either
            // password must open the result.
            byte[] encrypted = PDFEncryption.Encrypt(TestPdf.Make("Secret page"), "owner-pass", "user-pass");

            using (PigDocument document = PigDocument.Open(encrypted, new ParsingOptions { Password = "user-pass" }))
            {
                Assert.Contains("Secret page", document.GetPage(1).Text);
            }
            using (PigDocument document = PigDocument.Open(encrypted, new ParsingOptions { Password = "owner-pass" }))
            {
                Assert.Equal(1, document.NumberOfPages);
            }
            // Opening without a password has to fail by the time a page is read.
            Assert.ThrowsAny<Exception>(() => PigDocument.Open(encrypted).GetPage(1));
            string trailer = System.Text.Encoding.ASCII.GetString(encrypted);
            // The AESV3 name in the file shows the AES-256 crypt filter was used.
            Assert.Contains("/AESV3", trailer);

            // A non-ASCII user password must open the file, while a password one letter off must
            // not.
            byte[] accented = PDFEncryption.Encrypt(TestPdf.Make("Secret page"), "owner-pass", "hasło");
            using (PigDocument document = PigDocument.Open(accented, new ParsingOptions { Password = "hasło" }))
            {
                Assert.Contains("Secret page", document.GetPage(1).Text);
            }
            Assert.ThrowsAny<Exception>(() => PigDocument.Open(accented, new ParsingOptions { Password = "hasła" }).GetPage(1));
        }

        [Fact]
        public void ExtractionGivesTextAndPagesInOrder()
        {
            byte[] pdf = TestPdf.Make("First page", "Second page");

            Assert.Equal(2, PDFExtraction.GetPageCount(pdf));
            List<string> pages = PDFExtraction.GetPageText(pdf);
            Assert.Equal(new[] { "First page", "Second page" }, pages.ConvertAll(p => p.Trim()));
            string text = PDFExtraction.GetText(pdf);
            Assert.True(text.IndexOf("First page") < text.IndexOf("Second page"));
        }

        [Fact]
        public void MergeAppendsTheSecondDocument()
        {
            byte[] merged = PDFManipulation.Merge(TestPdf.Make("A1", "A2"), TestPdf.Make("B1"));

            // The pages of the second document follow those of the first, in order.
            Assert.Equal(new[] { "A1", "A2", "B1" }, PDFExtraction.GetPageText(merged).ConvertAll(p => p.Trim()));
        }

        [Fact]
        public void ExportPagesKeepsBothEnds()
        {
            // The page numbers are 1-based and both ends are kept, so 2 to 3 out of four pages
            // gives P2 and P3.
            byte[] exported = PDFManipulation.ExportPages(TestPdf.Make("P1", "P2", "P3", "P4"), 2, 3);

            Assert.Equal(new[] { "P2", "P3" }, PDFExtraction.GetPageText(exported).ConvertAll(p => p.Trim()));
        }
    }
}
