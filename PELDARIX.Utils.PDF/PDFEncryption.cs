using iText.Kernel.Pdf;
using System;
using System.IO;
using System.Text;

namespace PELDARIX.Utils.PDF
{
    /// <summary>
    /// Provides methods for adding AES 256 security.
    /// </summary>
    public class PDFEncryption
    {
        /// <summary>
        /// Encrypt a PDF with a specified user and owner password.
        /// </summary>
        /// <param name="pdf">File contents of PDF to encrypt.</param>
        /// <param name="ownerPassword">Owner password.</param>
        /// <param name="userPassword">User password.</param>
        /// <returns>Encrypted PDF.</returns>
        public static byte[] Encrypt(byte[] pdf, string ownerPassword, string userPassword)
        {
            // Any failure in reading or encrypting is rethrown to the caller; no partial output is
            // returned.
            try
            {
                // Setup encryption properties
                EncryptionProperties encryptionProperties = new EncryptionProperties();
                // AES-256 takes its passwords as UTF-8, so every character counts.
                encryptionProperties.SetStandardEncryption(
                    /* User password */
                    userPassword != null ? Encoding.UTF8.GetBytes(userPassword) : null, 
                    /* Owner password */
                    ownerPassword != null ? Encoding.UTF8.GetBytes(ownerPassword) : null, 
                    /* Allow printing and copying */
                    EncryptionConstants.ALLOW_PRINTING | EncryptionConstants.ALLOW_COPY,
                    /* Encrypt with AES 256 bit */
                    EncryptionConstants.ENCRYPTION_AES_256);

                MemoryStream memPdf = new MemoryStream(pdf);
                MemoryStream encryptedPdf = new MemoryStream();

                PdfReader reader = new PdfReader(memPdf);
                // The reader is consumed here and the encrypted copy is written to encryptedPdf; the
                // input array is not changed.
                PdfEncryptor.Encrypt(reader, encryptedPdf, encryptionProperties);

                return encryptedPdf.ToArray();
            } 
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
