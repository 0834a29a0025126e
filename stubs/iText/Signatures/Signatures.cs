// Stand-in for iText 7's iText.Signatures (not served by the package registry): the signing types the
// libraries call.
using System;
using System.Collections.Generic;
using System.IO;
using iText.Kernel.Pdf;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace iText.Signatures
{
    public interface IExternalSignatureContainer
    {
        byte[] Sign(Stream data);
        void ModifySigningDictionary(PdfDictionary signDic);
    }
    public interface ITSAClient
    {
        byte[] GetTimeStampToken(byte[] imprint);
    }
    public class PdfPKCS7
    {
        public PdfPKCS7(ICipherParameters privKey, X509Certificate[] certChain, string hashAlgorithm, bool hasRSAdata) { }
        public byte[] GetAuthenticatedAttributeBytes(byte[] secondDigest, byte[] ocsp, ICollection<byte[]> crlBytes, PdfSigner.CryptoStandard sigtype) => throw new NotImplementedException();
        public void SetExternalDigest(byte[] digest, byte[] RSAdata, string digestEncryptionAlgorithm) => throw new NotImplementedException();
        public byte[] GetEncodedPKCS7(byte[] secondDigest, ITSAClient tsaClient, byte[] ocsp, ICollection<byte[]> crlBytes, PdfSigner.CryptoStandard sigtype) => throw new NotImplementedException();
    }
    public class PdfSignatureAppearance
    {
        public PdfSignatureAppearance SetCertificate(X509Certificate signCertificate) => this;
    }
    public class PdfSigner
    {
        public const int NOT_CERTIFIED = 0;
        public enum CryptoStandard { CMS }
        public PdfSigner(PdfReader reader, Stream outputStream, StampingProperties properties) { }
        public void SetFieldName(string fieldName) { }
        public void SetCertificationLevel(int certificationLevel) { }
        public PdfSignatureAppearance GetSignatureAppearance() => new PdfSignatureAppearance();
        public void SignExternalContainer(IExternalSignatureContainer externalSignatureContainer, int estimatedSize) => throw new NotImplementedException();
        public static void SignDeferred(PdfDocument document, string fieldName, Stream outs, IExternalSignatureContainer externalSignatureContainer) => throw new NotImplementedException();
    }
    public class OcspClientBouncyCastle
    {
        public OcspClientBouncyCastle(object verifier) { }
        public byte[] GetEncoded(X509Certificate checkCert, X509Certificate issuerCert, string url) => throw new NotImplementedException();
    }
    public class TSAClientBouncyCastle : ITSAClient
    {
        public TSAClientBouncyCastle(string url) { }
        protected virtual byte[] GetTSAResponse(byte[] requestBytes) => throw new NotImplementedException();
        public byte[] GetTimeStampToken(byte[] imprint) => throw new NotImplementedException();
    }
}
