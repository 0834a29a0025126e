// Stand-in for iText 7's PKCS#7 container builder (not served by the package registry), on
// BouncyCastle: a detached CMS SignedData whose RSA signature is made outside.
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ocsp;
using PkcsObjectIdentifiers = Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace iText.Signatures
{
    public class PdfPKCS7
    {
        /// <summary>
        /// Adobe's revocation-information attribute, which carries the OCSP response.
        /// </summary>
        static readonly DerObjectIdentifier AdobeRevocationInfoArchival = new DerObjectIdentifier("1.2.840.113583.1.1.8");

        readonly X509Certificate[] _certChain;
        readonly string _hashAlgorithm;
        readonly AlgorithmIdentifier _digestAlgorithm;
        byte[] _externalDigest;

        /// <summary>
        /// The private key is not used: the signature is set later with SetExternalDigest.
        /// </summary>
        public PdfPKCS7(ICipherParameters privKey, X509Certificate[] certChain, string hashAlgorithm, bool hasRSAdata)
        {
            _certChain = certChain;
            _hashAlgorithm = hashAlgorithm;
            _digestAlgorithm = new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(hashAlgorithm), DerNull.Instance);
        }

        /// <summary>
        /// The DER SET of signed attributes: content type, the message digest and, when given, the
        /// OCSP response.
        /// </summary>
        public byte[] GetAuthenticatedAttributeBytes(byte[] secondDigest, byte[] ocsp, ICollection<byte[]> crlBytes, PdfSigner.CryptoStandard sigtype)
        {
            return GetAuthenticatedAttributeSet(secondDigest, ocsp).GetEncoded(Asn1Encodable.Der);
        }

        /// <summary>
        /// Keeps the signature made outside over the hash of the signed attributes.
        /// </summary>
        public void SetExternalDigest(byte[] digest, byte[] RSAdata, string digestEncryptionAlgorithm)
        {
            _externalDigest = digest;
        }

        /// <summary>
        /// Gives the detached CMS SignedData with the chain and one SignerInfo; with a TSA client
        /// the signature value gets a timestamp token as an unsigned attribute.
        /// </summary>
        public byte[] GetEncodedPKCS7(byte[] secondDigest, ITSAClient tsaClient, byte[] ocsp, ICollection<byte[]> crlBytes, PdfSigner.CryptoStandard sigtype)
        {
            Asn1Set unsignedAttributes = null;
            if (tsaClient != null)
            {
                byte[] token = tsaClient.GetTimeStampToken(DigestUtilities.CalculateDigest(_hashAlgorithm, _externalDigest));
                unsignedAttributes = new DerSet(new Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(Asn1Object.FromByteArray(token))));
            }

            X509Certificate signer = _certChain[0];
            SignerInfo signerInfo = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(signer.IssuerDN, signer.SerialNumber)),
                _digestAlgorithm,
                GetAuthenticatedAttributeSet(secondDigest, ocsp),
                new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                new DerOctetString(_externalDigest),
                unsignedAttributes);

            Asn1EncodableVector certificates = new Asn1EncodableVector();
            foreach (X509Certificate cert in _certChain)
            {
                certificates.Add(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(cert.GetEncoded())));
            }

            SignedData signedData = new SignedData(new DerSet(_digestAlgorithm), new ContentInfo(PkcsObjectIdentifiers.Data, null),
                new DerSet(certificates), null, new DerSet(signerInfo));
            return new ContentInfo(PkcsObjectIdentifiers.SignedData, signedData).GetEncoded(Asn1Encodable.Der);
        }

        Asn1Set GetAuthenticatedAttributeSet(byte[] secondDigest, byte[] ocsp)
        {
            Asn1EncodableVector attributes = new Asn1EncodableVector(
                new Attribute(CmsAttributes.ContentType, new DerSet(PkcsObjectIdentifiers.Data)),
                new Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(secondDigest))));
            if (ocsp != null)
            {
                OcspResponse response = new OcspResponse(new OcspResponseStatus(OcspResponseStatus.Successful),
                    new ResponseBytes(OcspObjectIdentifiers.PkixOcspBasic, new DerOctetString(ocsp)));
                attributes.Add(new Attribute(AdobeRevocationInfoArchival,
                    new DerSet(new DerSequence(new DerTaggedObject(true, 1, new DerSequence(response))))));
            }
            return new DerSet(attributes);
        }
    }
}
