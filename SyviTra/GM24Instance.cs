/*
 * Selects which fixed service address the PDFSigner constructor connects to.
 */
namespace SyviTra;

public enum GM24Instance
{
    Test,
    Production,
    Development
}
