using iText.License;
using SyviTra;
using Xunit;

namespace Security.Tests
{
    public class PDFSignerTests
    {
        [Fact]
        public void ConstructorRefusesWithoutTheLicenceKey()
        {
            Assert.Throws<LicenseKeyException>(() => new PDFSigner(GM24Instance.Development));
        }
    }
}
