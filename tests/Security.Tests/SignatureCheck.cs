/*
 * Verifies a signed PDF from the outside. It reads the byte range of the GM24Signature field with
 * PDFsharp and cuts the file into the signed bytes and the hex gap. It parses the gap as detached
 * CMS over those bytes and checks the signer, the digest and the timestamp token. The signer it
 * returns lets callers verify the signature value against a certificate. Sha256 is shared by the
 * other test classes.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Encoders;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Xunit;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Security.Tests
{
    static class SignatureCheck
    {
        /// <summary>
        /// Checks the GM24Signature field of a signed PDF: its byte range covers the file but the
        /// gap, the CMS in the gap names signerCert, digests those ranges, carries the OCSP
        /// response, and has a timestamp token over its signature only when asked for.
        /// </summary>
        public static SignerInformation Check(byte[] pdf, X509Certificate signerCert, bool timestamp)
        {
            int[] range;
            using (PdfDocument document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
            {
                // Each entry in /Fields is cast to a reference, so a field written inline would
                // fail here. Exactly one field may carry the name.
                PdfDictionary field = document.Internals.Catalog.Elements.GetDictionary("/AcroForm").Elements.GetArray("/Fields").Elements
                    .Select(item => (PdfDictionary)((PdfReference)item).Value).Single(item => item.Elements.GetString("/T") == "GM24Signature");
                range = field.Elements.GetDictionary("/V").Elements.GetArray("/ByteRange").Elements.Select(item => ((PdfInteger)item).Value).ToArray();
            }
            // For a 1000-byte file with its gap at offsets 400 to 600, the range is [0 400 600
            // 400]: the second part ends at 600 + 400 = 1000. The gap starts with < and ends with
            // >.
            Assert.Equal(0, range[0]);
            Assert.Equal(pdf.Length, range[2] + range[3]);
            Assert.Equal((byte)'<', pdf[range[1]]);
            Assert.Equal((byte)'>', pdf[range[2] - 1]);

            // The signed bytes are everything before the gap followed by everything after it.
            byte[] signedBytes = pdf.Take(range[1]).Concat(pdf.Skip(range[2])).ToArray();
            // The length leaves out both angle brackets: 600 - 400 - 2 = 198 hex digits in the
            // example above.
            byte[] container = Hex.Decode(Encoding.ASCII.GetString(pdf, range[1] + 1, range[2] - range[1] - 2));
            // The content is detached, so the signed bytes are handed to CMS separately from the
            // container.
            CmsSignedData cms = new CmsSignedData(new CmsProcessableByteArray(signedBytes), container);
            SignerInformation signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
            Assert.True(signer.SignerID.Match(signerCert));
            Assert.Contains(signerCert, cms.GetCertificates("Collection").GetMatches(null).Cast<X509Certificate>());

            // The message-digest attribute must be the SHA-256 of exactly the bytes outside the
            // gap.
            byte[] digest = ((Asn1OctetString)signer.SignedAttributes[CmsAttributes.MessageDigest].AttrValues[0]).GetOctets();
            Assert.Equal(Sha256(signedBytes), digest);
            Assert.NotNull(signer.SignedAttributes[new DerObjectIdentifier("1.2.840.113583.1.1.8")]);

            // With no unsigned attributes at all the token is null, which is what an untimestamped
            // signature must give.
            Attribute token = signer.UnsignedAttributes?[PkcsObjectIdentifiers.IdAASignatureTimeStampToken];
            Assert.Equal(timestamp, token != null);
            if (timestamp)
            {
                TimeStampToken timeStamp = new TimeStampToken(new CmsSignedData(token.AttrValues[0].GetEncoded()));
                // The timestamp imprint covers the signature value, not the document bytes.
                Assert.Equal(Sha256(signer.GetSignature()), timeStamp.TimeStampInfo.GetMessageImprintDigest());
            }
            return signer;
        }

        public static byte[] Sha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }
    }
}
