/*
 * Copies the three CryptoAPI values that identify a key container: the container name, provider
 * name and provider type.
 */
using System.Security.Cryptography;

namespace PELDARIX.Utils.Crypto
{
    public class KeyContainerInfo
    {
        public string KeyContainerName;
        public string ProviderName;
        public int ProviderType;

        public KeyContainerInfo(CspKeyContainerInfo info)
        {
            KeyContainerName = info.KeyContainerName;
            ProviderName = info.ProviderName;
            ProviderType = info.ProviderType;
        }
    }
}
