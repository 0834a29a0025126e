// Stand-in for iText 7's licence check (not served by the package registry). It always refuses: no
// licence file is accepted, whatever is given.
using System;
using System.IO;

namespace iText.License
{
    public class LicenseKeyException : Exception
    {
        public LicenseKeyException(string message) : base(message) { }
    }

    public static class LicenseKey
    {
        public static void LoadLicenseFile(Stream licenseIs)
        {
            throw new LicenseKeyException("The license file could not be loaded.");
        }

        public static string[] GetLicenseeInfo()
        {
            throw new LicenseKeyException("No license is loaded.");
        }
    }
}
