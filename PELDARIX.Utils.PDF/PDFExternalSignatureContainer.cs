using iText.Kernel.Pdf;
using iText.Signatures;
using Org.BouncyCastle.X509;
using System.IO;
using System.Security.Cryptography;

namespace PELDARIX.Utils.PDF
{
    /// <summary>
    /// Customized Signer Container that needed for signing the PDF with the Key Stored in Device(HSM/Pen Drive).
    /// It gives byte block to be signed by PKCS11 and accepts the signed bytes from PDFSigningProvider and embed in 
    /// PDF.   
    /// </summary>
    public class PDFExternalSignatureContainer : IExternalSignatureContainer
    {       
        /// <summary>
        /// Set only by the first constructor, which is used by the hashing pass; the deferred pass
        /// never calls ModifySigningDictionary.
        /// </summary>
        X509Certificate[] CertChain;
        PdfName Filter;
        PdfName SubFilter;

        /// <summary>
        /// Filled by Sign on the hashing pass and read back by PDFSignature.Hash, so the caller can
        /// carry these values to the second pass.
        /// </summary>
        public byte[] Hash;
        public byte[] AuthenticatedAttributes;
        public byte[] AuthenticatedAttributesHash;
        public PdfPKCS7 SignatureContainer;
        byte[] Signature;

        byte[] OCSP;
        string TSAUrl;
        byte[] TSACert;
        string TSAPwd;

        /// <summary>
        /// Constructor used when you don't have a signature
        /// </summary>
        /// <param name="certChain">Certificate chain of the signing certificate</param>
        /// <param name="filter">PDF Specification Filter</param>
        /// <param name="subFilter">PDF Specification SubFilter</param>
        /// <param name="ocsp">OCSP Response</param>
        public PDFExternalSignatureContainer(X509Certificate[] certChain, PdfName filter, PdfName subFilter, byte[] ocsp)
        {
            CertChain = certChain;
            Filter = filter;
            SubFilter = subFilter;
            OCSP = ocsp;
        }

        /// <summary>
        /// Constructor used when you have the signature ready
        /// </summary>
        /// <param name="hash">Hash of the PDF</param>
        /// <param name="signatureContainer">Signature Container</param>
        /// <param name="signature">Signature</param>
        /// <param name="tsaUrl">TSA Authority URL</param>
        /// <param name="tsaCert">TSA Cert as BLOB</param>
        /// <param name="tsaPwd">TSA Certificate Password</param>
        /// <param name="ocsp">OCSP Response</param>
        public PDFExternalSignatureContainer(byte[] hash, PdfPKCS7 signatureContainer, byte[] signature, 
            string tsaUrl, byte[] tsaCert, string tsaPwd, byte[] ocsp)
        {
            // Hash and SignatureContainer must be the ones kept from the hashing pass of the same
            // file, or the embedded signature will not match the document bytes.
            SignatureContainer = signatureContainer;
            Signature = signature;
            Hash = hash;
            TSAUrl = tsaUrl;
            TSACert = tsaCert;
            TSAPwd = tsaPwd;
            OCSP = ocsp;
        }

        /// <summary>
        /// For Setting the Filter and SubFilter to the document
        /// </summary>  
        /// <param name="signDic"> The signature dictionary. </param>
        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            // Filter and SubFilter are null on a container built with the second constructor, so
            // this is only meaningful on the hashing pass.
            signDic.Put(PdfName.Filter, Filter);
            signDic.Put(PdfName.SubFilter, SubFilter);
        }
        
        /// <summary>
        /// Signs the document using the detached mode, CMS or CAdES equivalent.
        /// This intermediary step is required because it is not possible to get an instance
        /// of PdfPKCS7 until the original document is hashed.
        /// </summary>
        /// <param name="data">The bytes which need to be hashed and signed.</param>
        /// <returns>The encoded PKCS7 signature when a signature is present, otherwise an empty array.</returns>
        public byte[] Sign(Stream data)
        {
            // Check if the signature is already done
            if (Signature != null)
            {
                // Add the externally produced RSA signature to the container
                SignatureContainer.SetExternalDigest(Signature, null, "RSA");

                // Check for TSA
                if (TSAUrl != null)
                {
                    PDFTimestamp tsa = new PDFTimestamp(TSAUrl, TSACert, TSAPwd);
                    // The timestamp is requested while the container is being encoded, so the TSA
                    // is contacted once per file on the deferred pass.
                    return SignatureContainer.GetEncodedPKCS7(Hash, tsa, OCSP, null, PdfSigner.CryptoStandard.CMS);
                }
                else
                {
                    return SignatureContainer.GetEncodedPKCS7(Hash, null, OCSP, null, PdfSigner.CryptoStandard.CMS);
                }                
            }
            else
            {
                // Get the hash using SHA-256 (mandated by the PDF standard)
                using (var hasher = new SHA256CryptoServiceProvider())
                {
                    // data covers the signed byte ranges of the prepared PDF, excluding the
                    // reserved signature gap, so this digest matches what the deferred pass will
                    // sign.
                    Hash = hasher.ComputeHash(data);
                }

                // Create the signature container
                SignatureContainer = new PdfPKCS7(null, CertChain, "SHA-256", false);

                // Create the contents of the CMS signing packet, including the hash and OCSP data
                AuthenticatedAttributes = SignatureContainer.GetAuthenticatedAttributeBytes(Hash, OCSP, null, PdfSigner.CryptoStandard.CMS);

                // Get the hash of those attributes, as RSA should not taken a large input.
                using (var hasher = new SHA256CryptoServiceProvider())
                {
                    AuthenticatedAttributesHash = hasher.ComputeHash(AuthenticatedAttributes);
                }
               
                // An empty result leaves the reserved signature space blank; the real container is
                // written later by SignDeferred.
                return new byte[0];
            }
        }
    }
}
