// Stand-in for iText 7's iText.Kernel.Pdf (not served by the package registry): the members the
// libraries call, reading and writing through PDFsharp and reading text through PdfPig.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace iText.Kernel.Pdf
{
    /// <summary>
    /// Reads the whole source stream from its current position; the bytes are shared by every
    /// document and signer opened on this reader.
    /// </summary>
    public class PdfReader : IDisposable
    {
        readonly Stream _source;
        internal readonly byte[] Bytes;

        public PdfReader(Stream source)
        {
            _source = source;
            MemoryStream copy = new MemoryStream();
            source.CopyTo(copy);
            Bytes = copy.ToArray();
        }

        public void Close()
        {
            _source.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class PdfWriter
    {
        internal readonly Stream Output;

        public PdfWriter(Stream output)
        {
            Output = output;
        }
    }

    /// <summary>
    /// A document on a reader is opened for import; a document on a writer starts empty and writes
    /// the whole PDF into the writer's stream when it is closed.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        internal readonly PdfReader Reader;
        readonly PdfWriter _writer;
        internal readonly SharpDocument Document;
        UglyToad.PdfPig.PdfDocument _textDocument;
        bool _closed;

        public PdfDocument(PdfReader reader)
        {
            Reader = reader;
            Document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(reader.Bytes), PdfDocumentOpenMode.Import);
        }

        public PdfDocument(PdfWriter writer)
        {
            _writer = writer;
            Document = new SharpDocument();
        }

        internal UglyToad.PdfPig.PdfDocument TextDocument => _textDocument ??= UglyToad.PdfPig.PdfDocument.Open(Reader.Bytes);

        public int GetNumberOfPages()
        {
            return Document.PageCount;
        }

        public PdfPage GetPage(int pageNumber)
        {
            return new PdfPage(this, pageNumber);
        }

        public void Close()
        {
            if (_closed)
                return;
            _closed = true;
            if (_writer != null)
                Document.Save(_writer.Output, true);
            _textDocument?.Dispose();
            Document.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// A page by its 1-based number in its document.
    /// </summary>
    public class PdfPage
    {
        internal readonly PdfDocument Document;
        internal readonly int Number;

        internal PdfPage(PdfDocument document, int number)
        {
            Document = document;
            Number = number;
        }
    }

    public class PdfName
    {
        public static readonly PdfName Filter = new PdfName("Filter");
        public static readonly PdfName SubFilter = new PdfName("SubFilter");
        public static readonly PdfName Adobe_PPKLite = new PdfName("Adobe.PPKLite");
        public static readonly PdfName Adbe_pkcs7_detached = new PdfName("adbe.pkcs7.detached");

        internal readonly string Value;

        PdfName(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Name entries by key, as the signing code sets them on a signature dictionary.
    /// </summary>
    public class PdfDictionary
    {
        internal readonly Dictionary<string, PdfName> Entries = new Dictionary<string, PdfName>();

        public void Put(PdfName key, PdfName value)
        {
            Entries[key.Value] = value;
        }
    }

    public class StampingProperties
    {
    }

    public static class EncryptionConstants
    {
        public const int ALLOW_PRINTING = 4 | 2048;
        public const int ALLOW_COPY = 16;
        public const int ENCRYPTION_AES_256 = 3;
    }

    public class EncryptionProperties
    {
        internal byte[] UserPassword;
        internal byte[] OwnerPassword;
        internal int Permissions;
        internal int Algorithm;

        public void SetStandardEncryption(byte[] userPassword, byte[] ownerPassword, int permissions, int encryptionAlgorithm)
        {
            UserPassword = userPassword;
            OwnerPassword = ownerPassword;
            Permissions = permissions;
            Algorithm = encryptionAlgorithm;
        }
    }

    public static class PdfEncryptor
    {
        /// <summary>
        /// Writes an AES-256 encrypted copy of the reader's document; only the permissions given are
        /// granted.
        /// </summary>
        public static void Encrypt(PdfReader reader, Stream output, EncryptionProperties properties)
        {
            if (properties.Algorithm != EncryptionConstants.ENCRYPTION_AES_256)
                throw new NotSupportedException("Only AES-256 encryption is supported.");

            using (SharpDocument document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(reader.Bytes), PdfDocumentOpenMode.Modify))
            {
                var settings = document.SecuritySettings;
                settings.UserPassword = properties.UserPassword == null ? "" : Encoding.UTF8.GetString(properties.UserPassword);
                settings.OwnerPassword = properties.OwnerPassword == null ? "" : Encoding.UTF8.GetString(properties.OwnerPassword);
                settings.PermitPrint = settings.PermitFullQualityPrint = (properties.Permissions & EncryptionConstants.ALLOW_PRINTING) != 0;
                settings.PermitExtractContent = (properties.Permissions & EncryptionConstants.ALLOW_COPY) != 0;
                settings.PermitModifyDocument = settings.PermitAnnotations = settings.PermitFormsFill = settings.PermitAssembleDocument = false;
                document.SecurityHandler.SetEncryptionToV5();
                document.Save(output, false);
            }
        }
    }
}
