/*
 * Public signing API implemented by PDFSigner. Calls are expected in order: first Authenticate,
 * then SetSigningCertificate to choose a key by serial number, then any of the sign methods for a
 * file, a byte array or a folder of PDFs. CertficateSource limits certificate listing to hardware
 * keys, software keys or both.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace SyviTra
{
    public interface IPDFSigner
    {
        void Authenticate(string login, string password);

        List<X509Certificate2> GetCertificateList(CertficateSource source = CertficateSource.Any);

        X509Certificate2 GetCertificate(string certSN);

        void SetSigningCertificate(string certSN, string PIN = null);

        void SignFile(string filePath, bool timestamp = true);
        
        byte[] SignContent(byte[] content, bool timestamp= true);

        void SignDirectory(string dirPath, bool timestamp = true);

        CertificateProperties GetCertificateProperties(string certSN);
    }

    public enum CertficateSource
    {
        Any,
        Hardware,
        Software
    }
}
