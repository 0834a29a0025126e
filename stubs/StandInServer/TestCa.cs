// Stand-in for a certificate authority: a test CA made anew at each start, with the signer, the
// timestamp authority and the timestamp client certificates it issues.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace StandIn
{
    public class TestCa
    {
        public const string SignerPassword = "signer";
        public const string TsaClientPassword = "tsa-client";

        readonly SecureRandom _random = new SecureRandom();
        public readonly HashSet<BigInteger> IssuedSerials = new HashSet<BigInteger>();
        public readonly AsymmetricCipherKeyPair CaKey;
        public readonly AsymmetricCipherKeyPair TsaKey;
        public readonly X509Certificate CaCert;
        public readonly X509Certificate SignerCert;
        public readonly X509Certificate TsaCert;
        public readonly byte[] TsaClientPfx;

        /// <summary>
        /// Writes ca.cer, signer.pfx (password SignerPassword) and tsa-client.pfx (password
        /// TsaClientPassword) into folder; the signer's OCSP address is baseUrl + "ocsp".
        /// </summary>
        public TestCa(string baseUrl, string folder)
        {
            CaKey = NewKey();
            CaCert = Issue("CN=Stand-in Test CA", CaKey.Public, true,
                (X509Extensions.KeyUsage, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign)));

            // Mono hands a store key to BTLS with D padded to the modulus length and DP, DQ, QInv to half of it,
            // and BoringSSL refuses a padded value that starts with a zero byte: the signer goes into Mono's
            // store, so its key is made again until each of those values fills its length.
            AsymmetricCipherKeyPair signerKey;
            do
            {
                signerKey = NewKey();
            }
            while (!FillsMonoLengths((RsaPrivateCrtKeyParameters)signerKey.Private));
            SignerCert = Issue("CN=Stand-in Signer", signerKey.Public, false,
                (X509Extensions.KeyUsage, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation)),
                (X509Extensions.AuthorityInfoAccess, new AuthorityInformationAccess(new AccessDescription(AccessDescription.IdADOcsp,
                    new GeneralName(GeneralName.UniformResourceIdentifier, baseUrl + "ocsp")))));

            TsaKey = NewKey();
            TsaCert = Issue("CN=Stand-in Timestamp Authority", TsaKey.Public, false,
                (X509Extensions.ExtendedKeyUsage, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping)));

            AsymmetricCipherKeyPair tsaClientKey = NewKey();
            X509Certificate tsaClientCert = Issue("CN=Stand-in Timestamp Client", tsaClientKey.Public, false,
                (X509Extensions.KeyUsage, new KeyUsage(KeyUsage.DigitalSignature)));

            TsaClientPfx = Pfx(tsaClientKey, tsaClientCert, TsaClientPassword);
            File.WriteAllBytes(Path.Combine(folder, "ca.cer"), CaCert.GetEncoded());
            File.WriteAllBytes(Path.Combine(folder, "signer.pfx"), Pfx(signerKey, SignerCert, SignerPassword));
            File.WriteAllBytes(Path.Combine(folder, "tsa-client.pfx"), TsaClientPfx);
        }

        public ISignatureFactory SignatureFactory(AsymmetricKeyParameter key)
        {
            return new Asn1SignatureFactory("SHA256WithRSA", key, _random);
        }

        AsymmetricCipherKeyPair NewKey()
        {
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(_random, 2048));
            return generator.GenerateKeyPair();
        }

        static bool FillsMonoLengths(RsaPrivateCrtKeyParameters key)
        {
            int length = key.Modulus.ToByteArrayUnsigned().Length;
            return key.Exponent.ToByteArrayUnsigned().Length == length
                && key.DP.ToByteArrayUnsigned().Length == length / 2
                && key.DQ.ToByteArrayUnsigned().Length == length / 2
                && key.QInv.ToByteArrayUnsigned().Length == length / 2;
        }

        /// <summary>
        /// Issues a certificate under the CA, or the CA's own when CaCert is not made yet; every
        /// extension but the OCSP address is critical.
        /// </summary>
        public X509Certificate Issue(string subject, AsymmetricKeyParameter publicKey, bool isCa, params (DerObjectIdentifier Oid, Asn1Encodable Value)[] extensions)
        {
            BigInteger serial = new BigInteger(64, _random).Add(BigInteger.One);
            IssuedSerials.Add(serial);

            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(serial);
            generator.SetIssuerDN(CaCert == null ? new X509Name(subject) : CaCert.SubjectDN);
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(publicKey);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(isCa));
            foreach (var extension in extensions)
            {
                generator.AddExtension(extension.Oid, extension.Oid != X509Extensions.AuthorityInfoAccess, extension.Value);
            }
            return generator.Generate(SignatureFactory(CaKey.Private));
        }

        /// <summary>
        /// A PKCS#12 store of the key and its certificate alone (with the CA beside them, certmgr at times
        /// persisted the key where Mono does not look for it), with BouncyCastle's default 3DES key
        /// encryption, in DER, which Mono reads.
        /// </summary>
        byte[] Pfx(AsymmetricCipherKeyPair key, X509Certificate cert, string password)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder().SetUseDerEncoding(true).Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(key.Private), new[] { new X509CertificateEntry(cert) });
            MemoryStream output = new MemoryStream();
            store.Save(output, password.ToCharArray(), _random);
            return output.ToArray();
        }
    }
}
