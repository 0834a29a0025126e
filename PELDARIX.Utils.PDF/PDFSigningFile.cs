using iText.Signatures;
using System.IO;

namespace PELDARIX.Utils.PDF
{
    /// <summary>
    /// Used for signing PDF files
    /// </summary>
    public class PDFSigningFile
    {
        /// <summary>
        /// Only required when adding time stamp authority to signature
        /// </summary>
        public long DocumentID;
                
        /// <summary>
        /// Original file which requires signing
        /// </summary>
        public MemoryStream OriginalFile;

        /// <summary>
        /// Hash result when generating hash
        /// </summary>
        public byte[] Hash;

        /// <summary>
        /// Hash request required for cloud signing services, from HSM server.
        /// </summary>
        public byte[] AuthenticatedAttributes;

        /// <summary>
        /// Hash request required for cloud signing services, from HSM server.
        /// </summary>
        public byte[] AuthenticatedAttributesHash;

        /// <summary>
        /// Blank signature container which will have signature added to it.
        /// </summary>
        public PdfPKCS7 SignatureContainer;

        /// <summary>
        /// Signed (without time stamp authority) signedFile
        /// </summary>
        public byte[] SignedFile;

        /// <summary>
        /// File signing signature appearance details
        /// </summary>
        public PDFSignatureAppearance SignatureAppearance = new PDFSignatureAppearance();
    }
}
