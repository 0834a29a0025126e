/*
 * Base class for PDFSigner; it declares no members beyond an empty constructor.
 */
using PELDARIX.Resources.Client;

namespace SyviTra;

public class PDFSignerBase
{
    public PDFSignerBase() { }
}
