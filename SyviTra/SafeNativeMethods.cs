/*
 * P/Invoke declarations for the Windows CryptoAPI in advapi32: acquiring and releasing a provider
 * context, and setting a provider parameter on it. CryptAcquireContext fills hProv by reference,
 * and that handle is what the other two calls take. The enums carry the native flag and parameter
 * values these calls expect.
 */
using System;
using System.Runtime.InteropServices;

namespace SyviTra;

internal static class SafeNativeMethods
{
    /// <summary>
    /// Each call returns false on failure. SetLastError lets the caller read the Win32 error
    /// afterwards through Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = false)]
    public static extern bool CryptAcquireContext(
        ref IntPtr hProv,
        string containerName,
        string providerName,
        int providerType,
        CryptContextFlags flags);

    [DllImport("advapi32.dll", SetLastError = true, ExactSpelling = false)]
    public static extern bool CryptReleaseContext(IntPtr hProv, Int32 dwFlags);

    /// <summary>
    /// pbData carries the parameter bytes, for example a PIN when dwParam is KeyExchangePin.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool CryptSetProvParam(
        IntPtr hProv,
        CryptParameter dwParam,
        [In] byte[] pbData,
        uint dwFlags);

    internal enum CertificateProperty
    {
        None = 0,
        CryptoProviderHandle = 1
    }

    internal enum CryptContextFlags
    {
        None = 0,
        /// <summary>
        /// Silent tells the provider not to show any UI, so an operation that needs user input
        /// fails instead of prompting.
        /// </summary>
        Silent = 0x00000040,
    }
    internal enum CryptParameter
    {
        None = 0,
        KeyExchangePin = 0x00000020,
    }
}
