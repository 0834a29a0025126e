/*
 * Flags returned by PDFSigner.GetCertificateProperties: whether the certificate's key is
 * hardware-backed and whether it is protected.
 */
namespace SyviTra;

public class CertificateProperties
{
    public bool IsHardware { get; set; }

    public bool IsProtected { get; set; }
}
