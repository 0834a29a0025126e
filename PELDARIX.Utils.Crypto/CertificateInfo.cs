/*
 * Holds one certificate together with the serial number, subject, issuer, expiry and store label
 * copied from it for listing.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace PELDARIX.Utils.Crypto
{
    public class CertificateInfo
    {
        public X509Certificate2 Certificate { get; set; }
        public string SerialNumber { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string Store { get; set; }
        public DateTime ValidTo { get; set; }
    }
}
