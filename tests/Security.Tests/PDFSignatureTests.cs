/*
 * Tests the batch signing steps against the fixture's test CA, OCSP responder and timestamp
 * server. The OCSP response is fetched first and is passed to both Hash and Sign. Hash gives each
 * file the hash of its authenticated attributes. Those hashes are signed outside with the signer's
 * RSA key, and Sign then puts each signature, with an optional timestamp, into its file. Each
 * result is checked with SignatureCheck. The last two tests use the timestamp client on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Tsp;
using PELDARIX.Utils.Crypto;
using PELDARIX.Utils.PDF;
using StandIn;
using Xunit;

namespace Security.Tests
{
    [Collection("StandIn")]
    public class PDFSignatureTests
    {
        readonly StandInFixture _standIn;

        public PDFSignatureTests(StandInFixture standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void GetOCSPIsGoodForTheSignerAndNullWithoutAnIssuer()
        {
            byte[] ocsp = PDFSignature.GetOCSP(_standIn.Chain);

            // The bytes parse as a basic OCSP response holding exactly one answer, which must be
            // Good and about the signer certificate.
            SingleResp single = new BasicOcspResp(BasicOcspResponse.GetInstance(Asn1Object.FromByteArray(ocsp))).Responses.Single();
            Assert.Equal(_standIn.Server.Ca.SignerCert.SerialNumber, single.GetCertID().SerialNumber);
            Assert.Equal(CertificateStatus.Good, single.GetCertStatus());
            // With the signer alone there is no issuer in the array, so no response can be asked
            // for and null comes back.
            Assert.Null(PDFSignature.GetOCSP(new[] { _standIn.Server.Ca.SignerCert }));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HashThenSignABatch(bool timestamp)
        {
            byte[] ocsp = PDFSignature.GetOCSP(_standIn.Chain);
            List<PDFSigningFile> files = new List<PDFSigningFile>
            {
                new PDFSigningFile { OriginalFile = new MemoryStream(TestPdf.Make("One")) },
                new PDFSigningFile { OriginalFile = new MemoryStream(TestPdf.Make("Two", "Three")) }
            };

            PDFSignature.Hash(files, _standIn.Chain, ocsp);
            List<byte[]> signatures;
            using (RSA rsa = _standIn.SignerCertificate().GetRSAPrivateKey())
            {
                // The signatures are made in file order, which Sign relies on to match each
                // signature to its file.
                signatures = ClientSignatureUtils.SignHashes(files.ConvertAll(file => file.AuthenticatedAttributesHash), rsa);
            }
            // A null URL signs without a timestamp, and the TSA client PFX and password then go
            // unused.
            PDFSignature.Sign(files, signatures, timestamp ? _standIn.Server.TsaUrl : null, _standIn.Server.Ca.TsaClientPfx, TestCa.TsaClientPassword, ocsp);

            // Page counts of 1 and 2 show that each file kept its own document and that the order
            // is unchanged.
            Assert.Equal(new[] { 1, 2 }, files.Select(file => PDFExtraction.GetPageCount(file.SignedFile)));
            foreach (PDFSigningFile file in files)
            {
                SignerInformation signer = SignatureCheck.Check(file.SignedFile, _standIn.Server.Ca.SignerCert, timestamp);
                Assert.True(signer.Verify(_standIn.Server.Ca.SignerCert));
            }
        }

        [Fact]
        public void TimestampClientGetsATokenForAnImprint()
        {
            byte[] imprint = SignatureCheck.Sha256(new byte[] { 1, 2, 3 });

            PDFTimestamp client = new PDFTimestamp(_standIn.Server.TsaUrl, _standIn.Server.Ca.TsaClientPfx, TestCa.TsaClientPassword);
            TimeStampToken token = new TimeStampToken(new CmsSignedData(client.GetTimeStamp(imprint)));

            Assert.Equal(imprint, token.TimeStampInfo.GetMessageImprintDigest());
            // Validate throws unless the token was signed by the timestamp server's certificate.
            token.Validate(_standIn.Server.Ca.TsaCert);
        }

        [Fact]
        public void TimestampClientNeedsAKeyInItsStore()
        {
            // The PKCS#12 store holds only the CA certificate and no key entry, which the client
            // must refuse with S4051.
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetCertificateEntry("ca", new X509CertificateEntry(_standIn.Server.Ca.CaCert));
            MemoryStream pfx = new MemoryStream();
            store.Save(pfx, "pass".ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());

            ApplicationException error = Assert.Throws<ApplicationException>(() => new PDFTimestamp(_standIn.Server.TsaUrl, pfx.ToArray(), "pass"));
            Assert.Equal(PELDARIX.Resources.Client.Strings.S4051, error.Message);
        }
    }
}
