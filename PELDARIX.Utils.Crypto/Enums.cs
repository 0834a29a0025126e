/*
 * Defines the certificate-source filter that GetStoreCertificateList uses to split certificates by
 * key location.
 */
using PELDARIX.Resources.Client;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PELDARIX.Utils.Crypto
{
    public class Enums
    {
        public enum CertficateSource
        {
            Any,
            Hardware,
            Software
        };
    }
}
