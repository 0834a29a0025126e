/*
 * Loads a PKCS#12 store from bytes, picks the first alias that has a private key, and builds a CMS
 * signed-data generator from that key and its certificate. GetTSAResponse wraps each outgoing
 * request in that signed data before handing it to the base client; GetTimeStamp calls the base
 * token method with an imprint.
 */
using iText.Signatures;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Security.Cryptography;

namespace PELDARIX.Utils.PDF
{
    /// <summary>
    /// Timestamp client for the Bouncy Castle library implementation for PDF use
    /// </summary>
    public class PDFTimestamp : TSAClientBouncyCastle
    {
        public PDFTimestamp(string url, byte[] certstore, string password) : base(url)
        {
            // A null password becomes an empty char array, so the store is opened with an empty
            // password.
            char[] pass = password == null ? new char[0] : password.ToCharArray();

            Pkcs12Store pfxStore = new Pkcs12Store(new MemoryStream(certstore), pass);

            string alias = null;
            // The first alias that holds a key wins, so when the store has several keys, its alias
            // order decides which one signs.
            foreach (string sAlias in pfxStore.Aliases)
            {
                if (pfxStore.GetKey(sAlias) != null)
                {
                    alias = sAlias;
                    break;
                }
            }
            // A store with no private key cannot sign, so construction fails here.
            if (alias == null)
            {
                throw new System.ApplicationException(PELDARIX.Resources.Client.Strings.S4051);
            }

            Org.BouncyCastle.X509.X509Certificate cert = pfxStore.GetCertificate(alias).Certificate;
            Org.BouncyCastle.Crypto.AsymmetricKeyParameter pk = pfxStore.GetKey(alias).Key;

            // The collection holds only the signing certificate, so the generated signed data
            // carries just that one certificate.
            Org.BouncyCastle.X509.Store.X509CollectionStoreParameters x509CSP = new Org.BouncyCastle.X509.Store.X509CollectionStoreParameters(
                new System.Collections.ArrayList() { cert });
            Org.BouncyCastle.X509.Store.IX509Store collStore = Org.BouncyCastle.X509.Store.X509StoreFactory.Create("CERTIFICATE/COLLECTION", x509CSP);


            // FromByteArray throws on invalid DER, and the cast needs the parsed object to be a
            // sequence.
            Org.BouncyCastle.Asn1.Cms.Attribute att = new Org.BouncyCastle.Asn1.Cms.Attribute(
                (Org.BouncyCastle.Asn1.Asn1Sequence)Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(new byte[] {
                    0x30, 0x3A, 0x06, 0x0B, 0x2A, 0x84, 0x68, 0x01, 0x86, 0xF6, 0x77, 0x03, 0x01,
                    0x01, 0x02, 0x31, 0x2B, 0x30, 0x29, 0x30, 0x03, 0x02, 0x01, 0x00, 0x04, 0x18,
                    0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30,
                    0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x08,
                    0x01, 0x01, 0x00, 0x01, 0x01, 0x00, 0x04, 0x00 }));

            Org.BouncyCastle.Asn1.Cms.AttributeTable unsignedAttributes =
                new Org.BouncyCastle.Asn1.Cms.AttributeTable(new System.Collections.Hashtable() { { att.AttrType, att } });

            cmsGenerator = new Org.BouncyCastle.Cms.CmsSignedDataGenerator();

            cmsGenerator.AddCertificates(collStore);
            // Signs with a SHA-1 digest, adds the attribute table as unsigned attributes, and
            // passes no signed attributes.
            cmsGenerator.AddSigner(pk, cert, Org.BouncyCastle.Cms.CmsSignedGenerator.DigestSha1, unsignedAttributes, null);
        }

        private Org.BouncyCastle.Cms.CmsSignedDataGenerator cmsGenerator;

        protected override byte[] GetTSAResponse(byte[] requestBytes)
        {
            if (cmsGenerator == null)
                return base.GetTSAResponse(requestBytes);

            Org.BouncyCastle.Cms.CmsProcessable cmsProcessable = new Org.BouncyCastle.Cms.CmsProcessableByteArray(requestBytes);
            // Passing true encapsulates the request bytes in the signed data, so the base call
            // receives the full CMS encoding.
            byte[] responseBytes = cmsGenerator.Generate(cmsProcessable, true).GetEncoded();

            return base.GetTSAResponse(responseBytes);
        }

        public byte[] GetTimeStamp(byte[] imprint)
        {
            return GetTimeStampToken(imprint);
        }
    }
}
