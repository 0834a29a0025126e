/*
 * Signs PDFs with a certificate from the Windows certificate stores after logging in to the
 * signing service. Authenticate records the login and pulls the timestamp authority settings.
 * SetSigningCertificate loads the certificate, its chain and an OCSP response into fields that
 * every later signing call reuses. SignStream signs in two passes: the first reserves space and
 * yields the hash of the signed attributes, the RSA key signs that hash, and the second pass
 * embeds the finished container with an optional timestamp. File signing writes a .tmp copy next
 * to each PDF and copies it over the original only once signing has succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PELDARIX.Resources.Client;
using PELDARIX.Utils.Crypto;
using PELDARIX.Utils.PDF;
using iText.Kernel.Pdf;
using iText.License;
using iText.Signatures;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SyviTra;

public class PDFSigner : PDFSignerBase, IPDFSigner
{
    /// <summary>
    /// Set only by a successful login. Every public method except Authenticate checks it through
    /// CheckIfAuthenticated.
    /// </summary>
    private bool _authenticated;
    private string _login;
    private string _password;

    protected X509Certificate2 _signingCert;
    /// <summary>
    /// BouncyCastle form of the chain built in SetSigningCertificate; SignStream uses index 0 as
    /// the signer certificate.
    /// </summary>
    private X509Certificate[] _signingCertChain;

    /// <summary>
    /// PIN passed to ClientSignatureUtils.GetRSA. It persists across certificate changes, because
    /// SetSigningCertificate replaces it only when a non-null PIN is given.
    /// </summary>
    protected string _pin;

    protected bool _isHardware;

    protected bool _isProtected;

    /// <summary>
    /// OCSP response fetched once per SetSigningCertificate and embedded in every signature. Its
    /// length also enlarges the space reserved for the signature.
    /// </summary>
    private byte[] _ocsp;

    /// <summary>
    /// The timestamp URL, store, store password, login and password are all filled by
    /// GetTimeStampConfig during Authenticate.
    /// </summary>
    private string _tsaUrl;

    private byte[] _tsaCert;

    private string _tsaCertPassword;

    private string _tsaLogin;

    private string _tsaPassword;

    /// <summary>
    /// Chosen in the constructor; Instance is read for each service call so that a stale client
    /// gets rebuilt.
    /// </summary>
    private GM24IntegrationServiceClientFactory serviceClientFactory { get; set; }


    public PDFSigner(GM24Instance instance)
    {
        // The embedded iText license is loaded before any signing object is created.
        using (Stream license = typeof(PDFSigner).Assembly.GetManifestResourceStream("SyviTra.itextkey1552310408108_0_OEM.xml"))
        {
            LicenseKey.LoadLicenseFile(license);
        }
        LicenseKey.GetLicenseeInfo();

        // Only Development uses plain HTTP; a value outside these three cases leaves the factory
        // null.
        switch (instance)
        {
            case GM24Instance.Test:
                serviceClientFactory = new GM24IntegrationServiceClientFactory("https://test.signing-service.example/WebService/GM24IntegrationService.svc", true);
                break;
            case GM24Instance.Production:
                serviceClientFactory = new GM24IntegrationServiceClientFactory("https://signing-service.example/WebService/GM24IntegrationService.svc", true);
                break;
            case GM24Instance.Development:
                serviceClientFactory = new GM24IntegrationServiceClientFactory("http://localhost/GM24WebApp/WebService/GM24IntegrationService.svc", false);
                break;
        }
    }

    public void Authenticate(string login, string password)
    {
        // The Utils extension is used here, so a whitespace-only login or password is rejected as
        // well.
        if (login.IsNullOrEmpty() || password.IsNullOrEmpty())
        {
            throw new PDFSignerException(Strings.S4013);
        }
        try
        {
            string allowed = null;
            serviceClientFactory.Instance.DirectorySignerLogin(login, password, out allowed);
            // Any non-empty reply counts as permission.
            if (allowed.Length > 0)
            {
                _login = login;
                _password = password;
                _authenticated = true;
                // Instance returns the same client unless it became stale between the two calls.
                serviceClientFactory.Instance.GetTimeStampConfig(login, password, out _tsaUrl, out _tsaCert, out _tsaCertPassword, out _tsaLogin, out _tsaPassword);
            }
            else
            {
                throw new PDFSignerException(Strings.S4011);
            }
        }
        catch (System.Net.WebException)
        {
            throw new PDFSignerException(Strings.S4012);
        }
        catch (Exception)
        {
            // Every other exception ends here as a fresh S4011. This includes the S4011 thrown
            // above and a null reply, which fails on Length.
            throw new PDFSignerException(Strings.S4011);
        }
    }

    public List<X509Certificate2> GetCertificateList(CertficateSource source = CertficateSource.Any)
    {
        CheckIfAuthenticated();

        List<X509Certificate2> result = new List<X509Certificate2>();


        // Maps the public enum to the library enum value by value; Any stays the default.
        PELDARIX.Utils.Crypto.Enums.CertficateSource cryptoSource = PELDARIX.Utils.Crypto.Enums.CertficateSource.Any;
        if (source == CertficateSource.Hardware)
            cryptoSource = PELDARIX.Utils.Crypto.Enums.CertficateSource.Hardware;
        if (source == CertficateSource.Software)
            cryptoSource = PELDARIX.Utils.Crypto.Enums.CertficateSource.Software;

        // Current-user certificates are added first, followed by local-machine ones.
        result.AddRange(CertificateUtils.GetStoreCertificateList(StoreLocation.CurrentUser, cryptoSource));
        result.AddRange(CertificateUtils.GetStoreCertificateList(StoreLocation.LocalMachine, cryptoSource));

        return result;
    }

    public X509Certificate2 GetCertificate(string certSN)
    {
        CheckIfAuthenticated();

        // The error codes are: not found gives S4003, no private key gives S4002, and a key that
        // throws CryptographicException when read gives S4060.
        var cert = CertificateUtils.GetCertificateBySN(certSN);
        if (cert == null)
        {
            throw new PDFSignerException(Strings.S4003, certSN);
        }
        if (!cert.HasPrivateKey)
        {
            throw new PDFSignerException(Strings.S4002, certSN);
        }
        try
        {
            // Reading PrivateKey opens the key. Only CryptographicException is mapped to S4060, so
            // the S4002 thrown here passes through unchanged.
            if (cert.PrivateKey == null)
            {
                throw new PDFSignerException(Strings.S4002, certSN);
            }
        }
        catch (CryptographicException)
        {
            throw new PDFSignerException(Strings.S4060, certSN);
        }
        return cert;
    }

    public CertificateProperties GetCertificateProperties(string certSN)
    {
        CheckIfAuthenticated();

        // This goes through GetCertificate, so the same not-found and private-key errors apply.
        var cert = GetCertificate(certSN);
        return new CertificateProperties() { IsHardware = CertificateUtils.IsHardware(cert), IsProtected = CertificateUtils.IsProtected(cert) };
    }

    public void SetSigningCertificate(string certSN, string PIN = null)
    {
        CheckIfAuthenticated();

        _signingCert = GetCertificate(certSN);
        _isHardware = CertificateUtils.IsHardware(_signingCert);
        _isProtected = CertificateUtils.IsProtected(_signingCert);
        if (PIN != null)
        {
            _pin = PIN;
        }
        // GetChain supplies encoded certificates. Each one is parsed into the same index, so the
        // chain order is preserved even though the loop runs backwards.
        List<byte[]> chainEncoded = CertificateUtils.GetChain(_signingCert);
        X509CertificateParser cp = new X509CertificateParser();
        _signingCertChain = new X509Certificate[chainEncoded.Count];
        for (Int32 i = _signingCertChain.Length - 1; i >= 0; i--)
        {
            _signingCertChain[i] = cp.ReadCertificate(chainEncoded[i]);
        }
        // Because OCSP is fetched here only once, signatures made later reuse this response.
        _ocsp = PDFSignature.GetOCSP(_signingCertChain);
    }

    public void SignFile(String file, Boolean timestamp = true)
    {
        CheckIfAuthenticated();

        if (_signingCert == null)
        {
            throw new PDFSignerException(Strings.S4009);
        }
        if (!File.Exists(file))
        {
            throw new PDFSignerException(Strings.S4010, file);
        }
        // Signing writes to file + ".tmp", and the original is overwritten only after that
        // succeeds. The finally block removes the temp file in every case, so a signing failure
        // leaves the original untouched.
        try
        {
            _SignFile(file, timestamp);
            File.Copy(file + ".tmp", file, true);
        }
        finally
        {
            if (File.Exists(file + ".tmp"))
            {
                File.Delete(file + ".tmp");
            }
        }
    }

    public Byte[] SignContent(Byte[] content, Boolean timestamp = true)
    {
        CheckIfAuthenticated();

        if (_signingCert == null)
        {
            throw new PDFSignerException(Strings.S4009);
        }

        // The key is opened for each call with the stored PIN and disposed once the signed bytes
        // are produced.
        using (RSA privateKey = ClientSignatureUtils.GetRSA(_signingCert, _pin))
        {
            using (MemoryStream pdf = new MemoryStream(content))
            {
                using (MemoryStream signedPdf = new MemoryStream())
                {
                    SignStream(pdf, signedPdf, timestamp, privateKey);
                    // ToArray copies the buffer, so the returned bytes stay valid after the stream
                    // is disposed.
                    return signedPdf.ToArray();
                }
            }
        }
    }

    public void SignDirectory(String dirPath, Boolean timestamp = true)
    {
        CheckIfAuthenticated();

        if (_signingCert == null)
        {
            throw new PDFSignerException(Strings.S4009);
        }
        if (!Directory.Exists(dirPath))
        {
            throw new PDFSignerException(Strings.S4008, dirPath);
        }
        // Only *.pdf files directly inside the folder are signed; subfolders are not searched.
        String[] files = Directory.GetFiles(dirPath, "*.pdf");
        if (files.Length == 0)
        {
            throw new PDFSignerException(Strings.S4007, dirPath);
        }
        // All files are signed before any original is replaced, so a signing failure leaves every
        // original unchanged. A failure during the copy phase can leave only some files replaced.
        // Temp files are removed in the finally block either way.
        try
        {
            for (Int32 i = 0; i < files.Length; i++)
            {
                _SignFile(files[i], timestamp);
            }
            for (Int32 i = 0; i < files.Length; i++)
            {
                File.Copy(files[i] + ".tmp", files[i], true);
            }
        }
        finally
        {
            for (Int32 i = 0; i < files.Length; i++)
            {
                if (File.Exists(files[i] + ".tmp"))
                {
                    File.Delete(files[i] + ".tmp");
                }
            }
        }
    }

    /// <summary>
    /// Creates or truncates file + ".tmp" and writes the signed copy there. A new key handle is
    /// opened for each file.
    /// </summary>
    private void _SignFile(String file, Boolean timestamp)
    {
        if (!File.Exists(file))
        {
            throw new PDFSignerException(Strings.S4010, file);
        }
        using (RSA privateKey = ClientSignatureUtils.GetRSA(_signingCert, _pin))
        {
            using (Stream pdf = File.OpenRead(file))
            {
                using (Stream signedPdf = File.Create(file + ".tmp"))
                {
                    SignStream(pdf, signedPdf, timestamp, privateKey);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same sign-all-then-copy-all pattern as SignDirectory, but with a key supplied by
    /// the caller and S4006 for a missing file.
    /// </summary>
    private void SignFiles(String[] files, Boolean timestamp, RSA rsa)
    {
        try
        {
            for (Int32 i = 0; i < files.Length; i++)
            {
                if (!File.Exists(files[i]))
                {
                    throw new PDFSignerException(Strings.S4006, files[i]);
                }
                using (Stream pdf = File.OpenRead(files[i]))
                {
                    using (Stream signedPdf = File.Create(files[i] + ".tmp"))
                    {
                        SignStream(pdf, signedPdf, timestamp, rsa);
                    }
                }
            }
            for (Int32 i = 0; i < files.Length; i++)
            {
                File.Copy(files[i] + ".tmp", files[i], true);
            }
        }
        finally
        {
            for (Int32 i = 0; i < files.Length; i++)
            {
                if (File.Exists(files[i] + ".tmp"))
                {
                    File.Delete(files[i] + ".tmp");
                }
            }
        }
    }

    /// <summary>
    /// The guard throws S4005 until Authenticate has succeeded.
    /// </summary>
    private void CheckIfAuthenticated()
    {
        if (!_authenticated)
        {
            throw new PDFSignerException(Strings.S4005);
        }
    }

    /// <summary>
    /// Each file is signed into its .tmp sibling without copying back or cleaning up; the caller
    /// has to do both.
    /// </summary>
    private void SignFileChunk(List<String> files, Boolean timestamp, RSA rsa)
    {
        foreach (var file in files)
        {
            if (!File.Exists(file))
            {
                throw new PDFSignerException(Strings.S4006, file);
            }
            using (Stream pdf = File.OpenRead(file))
            {
                using (Stream signedPdf = File.Create(file + ".tmp"))
                {
                    SignStream(pdf, signedPdf, timestamp, rsa);
                }
            }
        }
    }

    private void SignStream(Stream pdf, Stream signedPdf, Boolean timestamp, RSA rsa)
    {
        try
        {
            // First pass: prepare the signature field and reserve room for a container that does
            // not yet hold a signature value.
            var pdfReader = new PdfReader(pdf);
            var tempStream = new MemoryStream();
            var stampingProperties = new StampingProperties();
            var pdfSigner = new PdfSigner(pdfReader, tempStream, stampingProperties);
            // The deferred second pass finds the field by this exact name, so the two names must
            // match.
            pdfSigner.SetFieldName("GM24Signature");
            pdfSigner.SetCertificationLevel(PdfSigner.NOT_CERTIFIED);
            pdfSigner.GetSignatureAppearance().SetCertificate(_signingCertChain[0]);

            var external = new PDFExternalSignatureContainer(_signingCertChain, PdfName.Adobe_PPKLite, PdfName.Adbe_pkcs7_detached, _ocsp);
            // Space reserved for the container is 10240 bytes plus the OCSP length. For example, a
            // 1500-byte OCSP response gives 11740. The finished container has to fit into this
            // space.
            int contentEstimated = 10240;
            if (_ocsp != null)
            {
                contentEstimated += _ocsp.Length;
            }
            pdfSigner.SignExternalContainer(external, contentEstimated);
            // The container captured both hashes while iText wrote the first pass. Only the
            // signed-attributes hash goes to the RSA key; the document hash is kept for building
            // the final container.
            byte[] documentHash = external.Hash;
            byte[] authAttributesHash = external.AuthenticatedAttributesHash;
            byte[] pdfWithPadding = tempStream.ToArray();

            pdfReader.Close();

            byte[] signed = null;
            List<byte[]> signedHashList = null;

            // The static lock is shared by all PDFSigner instances, so only one thread at a time
            // signs a hash or writes a deferred signature.
            lock (_lockObject)
            {
                signedHashList = ClientSignatureUtils.SignHashes(new List<byte[]>() { authAttributesHash }, rsa);
            }
            signed = signedHashList[0];


            // Second pass: reopen the padded first-pass output from memory and fill in the
            // reserved space.
            pdfReader = new PdfReader(new MemoryStream(pdfWithPadding));
            PdfDocument pdfDocument = new PdfDocument(pdfReader);

            PDFExternalSignatureContainer external2 = null;
            // With timestamping, the TSA settings from Authenticate are passed in. Without it they
            // are null, and only the signature and the OCSP response are embedded.
            if (timestamp)
            {
                external2 = new PDFExternalSignatureContainer(documentHash, external.SignatureContainer, signed, _tsaUrl, _tsaCert, _tsaCertPassword, _ocsp);
            }
            else
            {
                external2 = new PDFExternalSignatureContainer(documentHash, external.SignatureContainer, signed, null, null, null, _ocsp);
            }

            lock (_lockObject)
            {
                PdfSigner.SignDeferred(pdfDocument, "GM24Signature", signedPdf, external2);
            }
            pdfReader.Close();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Static, so it serialises signing across every PDFSigner in the process.
    /// </summary>
    private static object _lockObject = new Object();
}
