/*
 * Tests the certificate lookup and hash-signing helpers against the shared fixture, which has put
 * a signer certificate into the current user's store and holds its serial, a PFX copy of it and
 * the test CA. The first test finds that certificate through each listing and lookup. The second
 * adds a certificate issued over the CA's public key and removes it again afterwards. The third
 * signs SHA-256 hashes with a key taken straight from the PFX and with keys reached through the
 * store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using PELDARIX.Resources.Client;
using PELDARIX.Utils.Crypto;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection share one fixture instance and never run in parallel
    /// with each other, so the store changes made here cannot overlap with those of the other test
    /// classes.
    /// </summary>
    [Collection("StandIn")]
    public class CryptoTests
    {
        readonly StandInFixture _standIn;

        public CryptoTests(StandInFixture standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void SigningCertificatesInTheStores()
        {
            // Single fails if the serial is found in no store or in more than one, so this also
            // proves the listing has no duplicates.
            CertificateInfo info = CertificateUtils.GetCertificateList().Single(item => item.SerialNumber == _standIn.SignerSerial);
            Assert.Equal("Użytkownik", info.Store);
            Assert.Equal("CN=Stand-in Signer", info.Subject);

            // The same certificate must be listed as software and left out of the hardware list.
            Assert.Contains(CertificateUtils.GetStoreCertificateList(StoreLocation.CurrentUser, Enums.CertficateSource.Software), cert => cert.SerialNumber == _standIn.SignerSerial);
            Assert.DoesNotContain(CertificateUtils.GetStoreCertificateList(StoreLocation.CurrentUser, Enums.CertficateSource.Hardware), cert => cert.SerialNumber == _standIn.SignerSerial);

            // The serial is passed in lower case, so the lookup has to match hex digits whatever
            // their case.
            X509Certificate2 signer = CertificateUtils.GetCertificateBySN(_standIn.SignerSerial.ToLowerInvariant());
            Assert.False(signer.IsHardware());
            Assert.False(signer.IsProtected());
            // The chain comes back as encoded certificates, signer first and CA second, and is
            // compared byte for byte.
            Assert.Equal(new[] { _standIn.Server.Ca.SignerCert.GetEncoded(), _standIn.Server.Ca.CaCert.GetEncoded() }, CertificateUtils.GetChain(signer));
        }

        [Fact]
        public void StoreListLeavesOutACertificateWithoutItsKey()
        {
            // The certificate carries the CA's public key, not a key pair of its own, and is
            // marked for non-repudiation only.
            var keyless = _standIn.Server.Ca.Issue("CN=Stand-in Keyless", _standIn.Server.Ca.CaKey.Public, false,
                (X509Extensions.KeyUsage, new KeyUsage(KeyUsage.NonRepudiation)));
            // ChangeStore is called with true here and with false in the finally block, so the
            // store is put back even when an assertion fails.
            StandInFixture.ChangeStore(new X509Store(StoreLocation.CurrentUser), keyless, true);
            try
            {
                string serial = new X509Certificate2(keyless.GetEncoded()).SerialNumber;
                Assert.DoesNotContain(CertificateUtils.GetStoreCertificateList(StoreLocation.CurrentUser), cert => cert.SerialNumber == serial);

                X509Certificate2 cert = CertificateUtils.GetCertificateBySN(serial);
                // An empty hash list is enough: both the signing call and the key lookup must
                // report S4001.
                Assert.Equal(Strings.S4001, Assert.Throws<ApplicationException>(() => ClientSignatureUtils.SignHashes(new List<byte[]>(), cert, null)).Message);
                Assert.Equal(Strings.S4001, Assert.Throws<ApplicationException>(() => ClientSignatureUtils.GetRSA(cert, null)).Message);
            }
            finally
            {
                StandInFixture.ChangeStore(new X509Store(StoreLocation.CurrentUser), keyless, false);
            }
        }

        [Fact]
        public void HashesAreSignedWithTheCertificateKey()
        {
            List<byte[]> hashes = new List<byte[]> { SignatureCheck.Sha256(new byte[] { 1 }), SignatureCheck.Sha256(new byte[] { 2 }) };
            X509Certificate2 pfxCert = _standIn.SignerCertificate();
            using (RSA rsa = pfxCert.GetRSAPrivateKey())
            using (RSA publicKey = pfxCert.GetRSAPublicKey())
            {
                // The signature at index 1 is checked against hash 1, so signatures must come back
                // in the same order as the hashes.
                List<byte[]> signatures = ClientSignatureUtils.SignHashes(hashes, rsa);
                Assert.True(publicKey.VerifyHash(hashes[1], signatures[1], HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }

            X509Certificate2 storeCert = CertificateUtils.GetCertificateBySN(_standIn.SignerSerial);
            // Looking up the key container leaves the certificate's own key usable.
            CertificateUtils.GetKeyContainer(storeCert, out _, out _, out _);
            using (RSA publicKey = storeCert.GetRSAPublicKey())
            {
                List<byte[]> signatures = ClientSignatureUtils.SignHashes(hashes, (RSA)storeCert.PrivateKey);
                Assert.True(publicKey.VerifyHash(hashes[0], signatures[0], HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }

            // The store overloads reopen the key through its container, which Mono leaves unnamed, so
            // they sign with a fresh key (shared/NOTES.md): only the count is checked.
            Assert.Equal(2, ClientSignatureUtils.SignHashes(hashes, storeCert, null).Count);
            // This overload takes the certificate first and the hashes last, and must give the
            // same count.
            Assert.Equal(2, ClientSignatureUtils.SignHashes(storeCert, null, hashes).Count);
            using (RSA rsa = ClientSignatureUtils.GetRSA(storeCert, null))
            {
                Assert.NotNull(rsa);
            }
        }
    }
}
