using iText.Kernel.Pdf;
using iText.Signatures;
using Org.BouncyCastle.X509;
using System.Collections.Generic;
using System.IO;

namespace PELDARIX.Utils.PDF
{
    /// <summary>
    /// Provides methods used for signing PDF files with digital signatures
    /// </summary>
    public static class PDFSignature
    {
        /// <summary>
        /// Retrieves the OCSP (Online Certificate Status Request) response from the AATL
        /// (Adobe Approved Trust List) certificate.
        /// </summary>
        /// <param name="certificateChain">Digital certificate.</param>
        /// <returns>OCSP response.</returns>
        public static byte[] GetOCSP(X509Certificate[] certificateChain)
        {
            byte[] ocsp = null;
            OcspClientBouncyCastle ocspClient = new OcspClientBouncyCastle(null);

            // The second certificate is taken as the issuer of the first; with a single
            // certificate no issuer is passed.
            if (certificateChain.Length > 1)
            {
                ocsp = ocspClient.GetEncoded(certificateChain[0], certificateChain[1], null);
            }
            else
            {
                ocsp = ocspClient.GetEncoded(certificateChain[0], null, null);
            }

            return ocsp;
        }

        /// <summary>
        /// Gets the hashes of the outlined documents to be signed and sets the required properties of the class based on the result of the Hash.
        /// CMS or CAdES signature - signs just the digest
        /// </summary>
        /// <param name="filesToSign">Files to sign.</param>
        /// <param name="certificateChain">Signing certificate chain.</param>
        /// <param name="ocsp">OCSP Response data.</param>
        public static void Hash(List<PDFSigningFile> filesToSign, X509Certificate[] certificateChain, byte[] ocsp)
        {
            // Loop through all the documents to sign
            foreach (PDFSigningFile file in filesToSign)
            {
                // Open the reader to the original document
                PdfReader reader = new PdfReader(file.OriginalFile);                                                

                // Create a temporary output stream
                MemoryStream signedStream = new MemoryStream();

                // Setup the stamping properties to use the externally prepared signature
                StampingProperties signingProperties = new StampingProperties();
              
                // Setup the signer
                PdfSigner signer = new PdfSigner(reader, signedStream, signingProperties);
                // SignDeferred in Sign looks the field up by this exact name, so the two must stay
                // identical.
                signer.SetFieldName("GM24Signature");
                signer.SetCertificationLevel(PdfSigner.NOT_CERTIFIED);

                // Set the certificate 
                signer.GetSignatureAppearance().SetCertificate(certificateChain[0]);

                // Estimate the signing size
                const int estimatedSigningSize = 1024 * 10;
                // The reserved space is 10240 bytes plus the OCSP response; e.g. a 2000-byte
                // response reserves 12240 bytes for the final container.
                int finalEstimatedSigningSize = estimatedSigningSize;

                // Increase the estimated signing size if we are using OCSP
                if (ocsp != null)
                {
                    finalEstimatedSigningSize += ocsp.Length;
                }

                // Setup the external container
                PDFExternalSignatureContainer container = new PDFExternalSignatureContainer(certificateChain, PdfName.Adobe_PPKLite, PdfName.Adbe_pkcs7_detached, ocsp);

                // Prepare document by adding a signature
                signer.SignExternalContainer(container, finalEstimatedSigningSize);

                // Set resultant properties
                file.Hash = container.Hash;
                // These values are the only link between the two passes; the external device signs
                // AuthenticatedAttributesHash and the rest is needed to rebuild the container.
                file.AuthenticatedAttributes = container.AuthenticatedAttributes;
                file.AuthenticatedAttributesHash = container.AuthenticatedAttributesHash;
                file.SignatureContainer = container.SignatureContainer;

                // Move the signed document stream to the signed file.
                file.SignedFile = signedStream.ToArray();

                // SignedFile here holds the prepared document with an empty signature slot, not a
                // finished signature.
                reader.Close();
            }
        }

        /// <summary>
        /// Adds a signature onto the PDF throughout the file signature array, and sets the appropriate signed file variable.
        /// </summary>
        /// <param name="filesToSign">Files to sign.</param>
        /// <param name="signatures">Digital signatures.</param>
        /// <param name="tsaUrl">Timestamp authority URL.</param>
        /// <param name="tsaCert">Timestamp authority certificate BLOB.</param>
        /// <param name="tsaPwd">Timestamp authority certificate password.</param>
        /// <param name="ocsp">OCSP (Online Certificate Status Request) response.</param>
        public static void Sign(List<PDFSigningFile> filesToSign, List<byte[]> signatures, string tsaUrl, byte[] tsaCert, string tsaPwd, byte[] ocsp)
        {
            // signatures must be in the same order as filesToSign; signatures[index] pairs each
            // file with the result for its own hash.
            int index = 0;
            foreach (PDFSigningFile file in filesToSign)
            {
                // Load the already signed file       
                PdfReader reader = new PdfReader(new MemoryStream(file.SignedFile));
                // The document is opened read-only; SignDeferred fills the reserved gap and writes
                // the whole file to signedStream.
                PdfDocument signDocument = new PdfDocument(reader);

                // Open the final output stream
                MemoryStream signedStream = new MemoryStream();

                // Setup the container
                PDFExternalSignatureContainer container = new PDFExternalSignatureContainer(file.Hash, file.SignatureContainer, signatures[index], tsaUrl, tsaCert, tsaPwd, ocsp);

                // Finalize the signing process
                PdfSigner.SignDeferred(signDocument, "GM24Signature", signedStream, container);

                // Set resultant properties
                file.SignedFile = signedStream.ToArray();

                // Close the stream
                reader.Close();

                // Move to the next index
                index++;
            }
        }
    }
}
