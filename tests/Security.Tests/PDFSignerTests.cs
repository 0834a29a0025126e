/*
 * Drives the signer facade end to end against the fixture's services: authentication, certificate
 * lookup, chain and OCSP set-up, and signing of bytes, of one file and of a folder, each checked
 * with SignatureCheck. The public constructor needs a licence key, so every test after the first
 * builds the signer without running the constructor. It gives the signer only a service client
 * factory and reads private fields through reflection. Calls must come in order: Authenticate
 * before any certificate call, and SetSigningCertificate before any signing, as the failure tests
 * show.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using iText.License;
using PELDARIX.Resources.Client;
using PELDARIX.Utils.PDF;
using SyviTra;
using Xunit;

namespace Security.Tests
{
    [Collection("StandIn")]
    public class PDFSignerTests
    {
        readonly StandInFixture _standIn;

        public PDFSignerTests(StandInFixture standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void ConstructorRefusesWithoutTheLicenceKey()
        {
            Assert.Throws<LicenseKeyException>(() => new PDFSigner(GM24Instance.Development));
        }

        /// <summary>
        /// Made behind the licence check, with only the service client factory that the constructor's
        /// Development case sets, pointed at the stand-in.
        /// </summary>
        PDFSigner NewSigner()
        {
            // GetUninitializedObject skips every constructor and field initializer, so all fields
            // start null or zero until the calls below fill them.
            PDFSigner signer = (PDFSigner)FormatterServices.GetUninitializedObject(typeof(PDFSigner));
            typeof(PDFSigner).GetProperty("serviceClientFactory", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(signer, new GM24IntegrationServiceClientFactory(_standIn.Server.IntegrationServiceUrl, false));
            return signer;
        }

        PDFSigner ReadySigner()
        {
            PDFSigner signer = NewSigner();
            // Authentication must come first, because SetSigningCertificate on an unauthenticated
            // signer is not what the tests expect.
            signer.Authenticate(StandInFixture.Login, StandInFixture.Password);
            signer.SetSigningCertificate(_standIn.SignerSerial);
            return signer;
        }

        /// <summary>
        /// The field is found by name at run time, so renaming a private field in PDFSigner breaks
        /// these tests only when they run, not when they compile.
        /// </summary>
        static T Field<T>(PDFSigner signer, string name)
        {
            return (T)typeof(PDFSigner).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(signer);
        }

        static void AssertFails(string message, Action action)
        {
            // Assert.Throws needs exactly PDFSignerException, not a subclass, and the message is
            // compared whole.
            Assert.Equal(message, Assert.Throws<PDFSignerException>(action).Message);
        }

        [Fact]
        public void AuthenticateGivesAccessAndTheTimestampSettings()
        {
            PDFSigner signer = NewSigner();
            // Before Authenticate, certificate calls fail with S4005.
            AssertFails(Strings.S4005, () => signer.GetCertificateList());

            signer.Authenticate(StandInFixture.Login, StandInFixture.Password);

            Assert.NotNull(signer.GetCertificateList());
            // A successful Authenticate also stores the timestamp URL and the TSA client PFX that
            // the service hands back.
            Assert.Equal(_standIn.Server.TsaUrl, Field<string>(signer, "_tsaUrl"));
            Assert.Equal(_standIn.Server.Ca.TsaClientPfx, Field<byte[]>(signer, "_tsaCert"));
        }

        [Fact]
        public void AuthenticateRefusesWrongOrBlankCredentials()
        {
            PDFSigner signer = NewSigner();

            // A wrong password gives S4011, and an empty or whitespace-only login gives S4013.
            AssertFails(Strings.S4011, () => signer.Authenticate(StandInFixture.Login, "wrong"));
            AssertFails(Strings.S4013, () => signer.Authenticate("", StandInFixture.Password));
            AssertFails(Strings.S4013, () => signer.Authenticate("  ", StandInFixture.Password));
            // None of the failed attempts leaves the signer authenticated, so signing still fails
            // with S4005.
            AssertFails(Strings.S4005, () => signer.SignContent(new byte[0]));
        }

        [Fact]
        public void CertificatesThroughTheSigner()
        {
            PDFSigner signer = NewSigner();
            signer.Authenticate(StandInFixture.Login, StandInFixture.Password);

            Assert.Contains(signer.GetCertificateList(CertficateSource.Any), cert => cert.SerialNumber == _standIn.SignerSerial);
            Assert.Contains(signer.GetCertificateList(CertficateSource.Software), cert => cert.SerialNumber == _standIn.SignerSerial);
            Assert.DoesNotContain(signer.GetCertificateList(CertficateSource.Hardware), cert => cert.SerialNumber == _standIn.SignerSerial);

            // Splitting after every second character and joining with colons turns a serial such
            // as 0A1B2C into 0a:1b:2c. The split ends with an empty piece, which leaves a trailing
            // colon for TrimEnd to remove. GetCertificate must accept that form as well.
            string colons = string.Join(":", System.Text.RegularExpressions.Regex.Split(_standIn.SignerSerial.ToLowerInvariant(), "(?<=\\G..)")).TrimEnd(':');
            Assert.Equal(_standIn.SignerSerial, signer.GetCertificate(colons).SerialNumber);
            // An unknown serial is named inside the S4003 message.
            AssertFails(string.Format(Strings.S4003, "0BADC0DE"), () => signer.GetCertificate("0BADC0DE"));

            CertificateProperties properties = signer.GetCertificateProperties(_standIn.SignerSerial);
            Assert.False(properties.IsHardware);
            Assert.False(properties.IsProtected);
        }

        [Fact]
        public void SetSigningCertificateBuildsTheChainAndFetchesOCSP()
        {
            PDFSigner signer = ReadySigner();

            // The chain must equal the fixture's chain element by element, and
            // SetSigningCertificate must also have fetched an OCSP response.
            Assert.Equal(_standIn.Chain, Field<Org.BouncyCastle.X509.X509Certificate[]>(signer, "_signingCertChain"));
            Assert.NotNull(Field<byte[]>(signer, "_ocsp"));
        }

        // The RSA value comes from ClientSignatureUtils.GetRSA, which under Mono reopens an unnamed key
        // container and signs with a fresh key (shared/NOTES.md): everything but that value is checked.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SignContent(bool timestamp)
        {
            byte[] signed = ReadySigner().SignContent(TestPdf.Make("Content"), timestamp);

            SignatureCheck.Check(signed, _standIn.Server.Ca.SignerCert, timestamp);
            // The signed bytes must still hold the page text unchanged.
            Assert.Equal("Content", PDFExtraction.GetText(signed).Trim());
        }

        [Fact]
        public void SignFileAndDirectoryInPlace()
        {
            PDFSigner signer = ReadySigner();
            // A random subfolder keeps runs apart. The single file is a sibling named after the
            // folder, so SignDirectory never sees it.
            string folder = Path.Combine(_standIn.Folder, Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string[] files = { Path.Combine(folder, "a.pdf"), Path.Combine(folder, "b.pdf") };
            foreach (string file in files)
            {
                File.WriteAllBytes(file, TestPdf.Make(Path.GetFileName(file)));
            }

            string single = folder + ".pdf";
            File.WriteAllBytes(single, TestPdf.Make("single"));
            // The false argument signs without a timestamp. Afterwards no .tmp file may remain
            // beside the signed file.
            signer.SignFile(single, false);
            SignatureCheck.Check(File.ReadAllBytes(single), _standIn.Server.Ca.SignerCert, false);
            Assert.False(File.Exists(single + ".tmp"));

            signer.SignDirectory(folder);
            foreach (string file in files)
            {
                // SignDirectory is given no timestamp flag, and its files are expected to carry a
                // timestamp.
                SignatureCheck.Check(File.ReadAllBytes(file), _standIn.Server.Ca.SignerCert, true);
            }
            // Only the two PDFs remain, so signing in place leaves no extra files in the folder.
            Assert.Equal(files, Directory.GetFiles(folder));
        }

        [Fact]
        public void SigningRefusesWhatIsMissing()
        {
            PDFSigner signer = NewSigner();
            signer.Authenticate(StandInFixture.Login, StandInFixture.Password);
            // Signing after Authenticate but before SetSigningCertificate fails with S4009.
            AssertFails(Strings.S4009, () => signer.SignContent(TestPdf.Make("x")));

            signer.SetSigningCertificate(_standIn.SignerSerial);
            string missing = Path.Combine(_standIn.Folder, "missing");
            // A missing file gives S4010, a missing folder S4008, and an existing folder with no
            // files S4007, each naming the path.
            AssertFails(string.Format(Strings.S4010, missing), () => signer.SignFile(missing));
            AssertFails(string.Format(Strings.S4008, missing), () => signer.SignDirectory(missing));
            string empty = Directory.CreateDirectory(Path.Combine(_standIn.Folder, Path.GetRandomFileName())).FullName;
            AssertFails(string.Format(Strings.S4007, empty), () => signer.SignDirectory(empty));
        }
    }
}
