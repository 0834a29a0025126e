/*
 * Finds certificates in the Windows certificate stores of the current user and the local machine,
 * and reads facts about their private keys. GetCertificateList merges the CurrentUser and
 * LocalMachine results of GetStoreCertificateList, labelling each entry by its store through
 * GetCertificateDesc. GetCertificateBySN searches the same two stores in the same order, but by
 * serial number and with no key-usage filter. IsHardware and IsProtected read flags from a
 * CryptoAPI RSA key container. GetKeyContainer returns the three values that identify such a
 * container. Every method opens a store read-only and closes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using PELDARIX.Resources.Client;

namespace PELDARIX.Utils.Crypto
{
    public static class CertificateUtils
    {
        public static List<CertificateInfo> GetCertificateList()
        {
            List<CertificateInfo> list = new List<CertificateInfo>();
            // CurrentUser entries come first in the merged list, and LocalMachine entries follow.
            list.AddRange(GetStoreCertificateList(StoreLocation.CurrentUser).Select(a => GetCertificateDesc(a, "Użytkownik")));
            list.AddRange(GetStoreCertificateList(StoreLocation.LocalMachine).Select(a => GetCertificateDesc(a, "Komputer")));
            return list;
        }

        /// <summary>
        /// Returns the raw DER bytes of each element of the chain that is built, ordered from the
        /// given certificate upward. The boolean result of Build is not checked, so a chain that is
        /// only partly built still yields its elements.
        /// </summary>
        public static List<byte[]> GetChain(X509Certificate2 cert)
        {
            X509Chain chain = new X509Chain();
            chain.Build(cert);

            List<byte[]> retVal = new List<byte[]>();
            foreach (X509ChainElement element in chain.ChainElements)
            {
                retVal.Add(element.Certificate.RawData);
            }
            return retVal;
        }

        public static X509Certificate2 GetCertificateBySN(string certSN)
        {
            // Strips every character that is not hex and upper-cases the rest. For example, "01
            // ab:CD" becomes "01ABCD".
            Regex rgx = new Regex("[^a-fA-F0-9]");
            certSN = rgx.Replace(certSN, string.Empty).ToUpper();


            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection foundCerts = store.Certificates.Find(X509FindType.FindBySerialNumber, certSN, false);
            store.Close();

            // Returns a CurrentUser certificate only when exactly one matches. The search there
            // passes validOnly false, so expired or unverified certificates count.
            if (foundCerts.Count == 1)
                return foundCerts[0];
            else
            {
                X509Store store2 = new X509Store(StoreLocation.LocalMachine);
                store2.Open(OpenFlags.ReadOnly);
                // The LocalMachine search passes validOnly true, so only certificates that pass
                // chain validation are found here. Zero matches or several give null.
                foundCerts = store2.Certificates.Find(X509FindType.FindBySerialNumber, certSN, true);
                store2.Close();

                if (foundCerts.Count != 1)
                    return null;
                else
                    return foundCerts[0];
            }
        }

        private static CertificateInfo GetCertificateDesc(X509Certificate2 cert, string store)
        {
            return new CertificateInfo
            {
                Certificate = cert,
                SerialNumber = cert.SerialNumber,
                Subject = cert.Subject,
                Issuer = cert.Issuer,
                ValidTo = cert.NotAfter,
                Store = store
            };
        }

        /// <summary>
        /// Keeps only certificates that are unexpired at the local current time, have a private
        /// key, and carry a key-usage extension with the NonRepudiation bit. It then filters by
        /// source. A certificate with no key-usage extension is always skipped.
        /// </summary>
        public static List<X509Certificate2> GetStoreCertificateList(StoreLocation storeLocation, Enums.CertficateSource source=Enums.CertficateSource.Any)
        {
            List<X509Certificate2> result = new List<X509Certificate2>();
            X509Store store = new X509Store(storeLocation);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 cert in store.Certificates)
            {
                if (cert.NotAfter < DateTime.Now)
                    continue;

                if (!cert.HasPrivateKey)
                    continue;
                if (cert.Extensions.Cast<X509Extension>().ToList().Any(a => a is X509KeyUsageExtension && ((a as X509KeyUsageExtension).KeyUsages & X509KeyUsageFlags.NonRepudiation) == X509KeyUsageFlags.NonRepudiation))
                {
                    // With Any, short-circuiting means IsHardware is never called. With Hardware
                    // or Software, it is called once for each candidate.
                    if (source == Enums.CertficateSource.Any ||
                        (source == Enums.CertficateSource.Hardware && cert.IsHardware()) ||
                        (source == Enums.CertficateSource.Software && !cert.IsHardware()))
                        result.Add(cert);
                }
            }
            store.Close();
            return result;
        }

        /// <summary>
        /// Reads the HardwareDevice flag of the key's CryptoAPI container. GetStoreCertificateList
        /// uses it for the hardware/software split.
        /// </summary>
        public static bool IsHardware(this X509Certificate2 cert)
        {
            return ((RSACryptoServiceProvider)cert.PrivateKey).CspKeyContainerInfo.HardwareDevice;
        }

        /// <summary>
        /// Reads whether the CryptoAPI key container is marked Protected. GetRSA uses it to decide
        /// whether a PIN is required.
        /// </summary>
        public static bool IsProtected(this X509Certificate2 cert)
        {
            return ((RSACryptoServiceProvider)cert.PrivateKey).CspKeyContainerInfo.Protected;
        }

        /// <summary>
        /// Fails with the resource message when the certificate has no private key; the provider is
        /// the certificate's own and stays open for its later uses.
        /// </summary>
        internal static void GetKeyContainer(X509Certificate2 cert, out string KeyContainerName, out string ProviderName, out int ProviderType)
        {
            KeyContainerName = null;
            ProviderName = null;
            ProviderType = 0;
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;
            if (rsa == null)
                throw new ApplicationException(string.Format(Strings.S4001, cert.SerialNumber));
            // These three values together identify the container. They are the same arguments that
            // the CspParameters constructor takes in ClientSignatureUtils.
            KeyContainerName = rsa.CspKeyContainerInfo.KeyContainerName;
            ProviderName = rsa.CspKeyContainerInfo.ProviderName;
            ProviderType = rsa.CspKeyContainerInfo.ProviderType;
        }
    }
}
