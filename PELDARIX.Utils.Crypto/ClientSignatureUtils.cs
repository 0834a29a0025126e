/*
 * Signs lists of precomputed hashes with a certificate's RSA private key, using SHA-256 with
 * PKCS#1 v1.5 padding. For CNG keys it supplies the PIN through the "SmartCardPin" key property.
 * For CryptoAPI keys it reopens the key container by provider type, provider name and container
 * name, with the PIN as KeyPassword. GetRSA prepares a key this way and hands it to the caller.
 * The two-argument SignHashes signs with such a key without disposing it. The cert-first overload
 * calls GetRSA again for every hash.
 */
using PELDARIX.Resources.Client;
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PELDARIX.Utils.Crypto
{
    /// <summary>
    /// Narzędzia do wykonywania operacji związanych z podpisywaniem
    /// </summary>
    public static class ClientSignatureUtils
    {
        /// <summary>
        /// Each hash is signed with SHA-256 as the hash algorithm name, so each entry is expected
        /// to be a SHA-256 digest. The output list keeps the input order. If the key is neither CNG
        /// nor CryptoAPI, the list comes back empty.
        /// </summary>
        public static List<byte[]> SignHashes(List<byte[]> hashes, X509Certificate2 cert, string pin)
        {
            List<byte[]> result = new List<byte[]>();

            if (!cert.HasPrivateKey)
                throw new ApplicationException(string.Format(Strings.S4001, cert.SerialNumber));

            RSA rsa = null;
            // Any failure while reading the private key is reported as the same missing-key
            // message as an absent key.
            try
            {
                rsa = cert.GetRSAPrivateKey();
            }
            catch (Exception)
            {
                throw new ApplicationException(string.Format(Strings.S4001, cert.SerialNumber));
            }

            if (rsa == null)
                throw new ApplicationException(string.Format(Strings.S4001, cert.SerialNumber));
            

            if (rsa is RSACng)
            {
                RSACng cngProvider = rsa as RSACng;
                // A PIN is demanded only when the CNG key has a UI protection level. Otherwise
                // signing goes ahead without one.
                if (cngProvider.Key.UIPolicy.ProtectionLevel != CngUIProtectionLevels.None)
                {
                    if (String.IsNullOrEmpty(pin))
                        throw new ApplicationException(string.Format(Strings.S4057));

                    byte[] passwordBytes;
                    // The PIN is passed as UTF-16LE with a terminating null character. If the PIN
                    // already ends in '\0' it is encoded as it is. Otherwise two zero bytes are
                    // appended: "1234" gives 8 bytes plus 2, for 10 bytes in all.
                    if (pin[pin.Length - 1] == '\0')
                        passwordBytes = Encoding.Unicode.GetBytes(pin);
                    else
                    {
                        passwordBytes = new byte[Encoding.Unicode.GetByteCount(pin) + 2];
                        Encoding.Unicode.GetBytes(pin, 0, pin.Length, passwordBytes, 0);
                    }
                    // CngPropertyOptions.None sets the PIN only on this key handle, unlike the
                    // Persist option in GetRSA.
                    CngProperty passwordProperty = new CngProperty("SmartCardPin", passwordBytes, CngPropertyOptions.None);

                    cngProvider.Key.SetProperty(passwordProperty);
                }

                foreach (byte[] h in hashes)
                {
                    result.Add(cngProvider.SignHash(h, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                }
            }
            else if (rsa is RSACryptoServiceProvider)
            {
                RSACryptoServiceProvider cryptoProvider = rsa as RSACryptoServiceProvider;

                int ProviderType = cryptoProvider.CspKeyContainerInfo.ProviderType;
                string ProviderName = cryptoProvider.CspKeyContainerInfo.ProviderName;
                string KeyContainerName = cryptoProvider.CspKeyContainerInfo.KeyContainerName;

                // A new provider is opened on the same container, so that KeyPassword can supply
                // the PIN before the key is used.
                CspParameters cspParams = new CspParameters(ProviderType, ProviderName, KeyContainerName);
                if (cryptoProvider.CspKeyContainerInfo.Protected)
                {
                    if (String.IsNullOrEmpty(pin))
                        throw new ApplicationException(string.Format(Strings.S4057));

                    SecureString pinSecureString = new SecureString();
                    foreach (char c in pin)
                        pinSecureString.AppendChar(c);
                    cspParams.KeyPassword = pinSecureString;
                }

                // The original provider is disposed before the container is reopened. Signing uses
                // only the new provider.
                rsa.Dispose();
                
                using (RSACryptoServiceProvider csp = new RSACryptoServiceProvider(cspParams))
                {
                    foreach (byte[] h in hashes)
                    {
                        result.Add(csp.SignHash(h, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a key that is ready to sign, with any required PIN already applied. The caller
        /// owns it and must dispose it. The result is null when the private key is neither RSACng
        /// nor RSACryptoServiceProvider.
        /// </summary>
        public static RSA GetRSA(X509Certificate2 cert, string pin)
        {
            if (!cert.HasPrivateKey)
                throw new ApplicationException(string.Format(Strings.S4001, cert.SerialNumber));

            RSA rsa = null;
            try
            {
                rsa = cert.GetRSAPrivateKey();
            }
            catch (Exception)
            {
                throw new ApplicationException(string.Format(Strings.S4001, cert.SerialNumber));
            }

            if (rsa == null)
                throw new ApplicationException(string.Format(Strings.S4001, cert.SerialNumber));

            if (rsa is RSACng)
            {
                RSACng cngProvider = rsa as RSACng;

                // A PIN is required when IsProtected reports a protected container or when the CNG
                // UI policy sets a protection level. A null UIPolicy alone does not require one.
                if (cert.IsProtected() || (cngProvider.Key.UIPolicy != null && cngProvider.Key.UIPolicy.ProtectionLevel != CngUIProtectionLevels.None))
                {
                    if (String.IsNullOrEmpty(pin))
                        throw new ApplicationException(string.Format(Strings.S4057));

                    byte[] passwordBytes;
                    if (pin[pin.Length - 1] == '\0')
                        passwordBytes = Encoding.Unicode.GetBytes(pin);
                    else
                    {
                        passwordBytes = new byte[Encoding.Unicode.GetByteCount(pin) + 2];
                        Encoding.Unicode.GetBytes(pin, 0, pin.Length, passwordBytes, 0);
                    }
                    CngProperty passwordProperty = new CngProperty("SmartCardPin", passwordBytes, CngPropertyOptions.Persist);

                    cngProvider.Key.SetProperty(passwordProperty);
                }

                // The same CNG object from GetRSAPrivateKey is returned, carrying the PIN
                // property.
                return cngProvider;

            }
            else if (rsa is RSACryptoServiceProvider)
            {
                RSACryptoServiceProvider cryptoProvider = rsa as RSACryptoServiceProvider;

                int ProviderType = cryptoProvider.CspKeyContainerInfo.ProviderType;
                string ProviderName = cryptoProvider.CspKeyContainerInfo.ProviderName;
                string KeyContainerName = cryptoProvider.CspKeyContainerInfo.KeyContainerName;

                CspParameters cspParams = new CspParameters(ProviderType, ProviderName, KeyContainerName);
                if (cryptoProvider.CspKeyContainerInfo.Protected)
                {
                    if (String.IsNullOrEmpty(pin))
                        throw new ApplicationException(string.Format(Strings.S4057));

                    SecureString pinSecureString = new SecureString();
                    foreach (char c in pin)
                        pinSecureString.AppendChar(c);

                    cspParams.KeyPassword = pinSecureString;
                }

                rsa.Dispose();

                // Returns a new provider on the original container, with the PIN in cspParams.
                return new RSACryptoServiceProvider(cspParams);
            }

            return null;
        }

        /// <summary>
        /// Uses a key the caller already holds, for example one from GetRSA, and leaves disposing
        /// it to the caller.
        /// </summary>
        public static List<byte[]> SignHashes(List<byte[]> hashes, RSA rsa)
        {
            List<byte[]> result = new List<byte[]>();

            foreach (byte[] h in hashes)
            {
                result.Add(rsa.SignHash(h, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }

            return result;
        }

        public static List<byte[]> SignHashes(X509Certificate2 cert, string PIN, List<byte[]> hashes)
        {
            List<byte[]> result = new List<byte[]>();

            foreach (byte[] h in hashes)
            {
                // A fresh key is obtained and disposed for every hash, so the PIN is applied again
                // each time.
                using (RSA rsa = GetRSA(cert, PIN))
                {
                    result.Add(rsa.SignHash(h, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                }
            }

            return result;
        }
    }
}
