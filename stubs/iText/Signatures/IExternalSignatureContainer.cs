// Stand-in for iText 7's iText.Signatures (not served by the package registry).
using System.IO;
using iText.Kernel.Pdf;

namespace iText.Signatures
{
    /// <summary>
    /// Signs the byte ranges of a prepared document from outside the signer.
    /// </summary>
    public interface IExternalSignatureContainer
    {
        /// <summary>
        /// Gives the signature container for data, the document bytes but the signature gap.
        /// </summary>
        byte[] Sign(Stream data);

        void ModifySigningDictionary(PdfDictionary signDic);
    }

    /// <summary>
    /// Gives an encoded RFC 3161 timestamp token for a SHA-256 imprint.
    /// </summary>
    public interface ITSAClient
    {
        byte[] GetTimeStampToken(byte[] imprint);
    }
}
