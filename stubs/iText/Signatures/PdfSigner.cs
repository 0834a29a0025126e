// Stand-in for iText 7's PdfSigner (not served by the package registry): an invisible signature
// field whose /Contents gap is filled by an external container, written through PDFsharp.
using System;
using System.IO;
using System.Linq;
using System.Text;
using iText.Kernel.Pdf;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using PdfDictionary = iText.Kernel.Pdf.PdfDictionary;
using PdfDocument = iText.Kernel.Pdf.PdfDocument;
using PdfName = iText.Kernel.Pdf.PdfName;
using PdfReader = iText.Kernel.Pdf.PdfReader;
using SharpDictionary = PdfSharp.Pdf.PdfDictionary;

namespace iText.Signatures
{
    public class PdfSignatureAppearance
    {
        /// <summary>
        /// The signature is invisible, so the certificate has nothing to draw.
        /// </summary>
        public PdfSignatureAppearance SetCertificate(X509Certificate signCertificate)
        {
            return this;
        }
    }

    public class PdfSigner
    {
        /// <summary>
        /// The stamping properties are ignored, unlike iText, whose signer opens the document with
        /// them.
        /// </summary>
        public const int NOT_CERTIFIED = 0;

        public enum CryptoStandard
        {
            CMS
        }

        /// <summary>
        /// Stands where the byte range goes until the gap is known; as wide as any range it holds.
        /// </summary>
        const string ByteRangePlaceholder = "[0 0000000000 0000000000 0000000000]";

        readonly PdfReader _reader;
        readonly Stream _output;
        readonly PdfSignatureAppearance _appearance = new PdfSignatureAppearance();
        /// <summary>
        /// Nothing gives this a default, unlike iText, whose signer makes up a unique field name
        /// (such as Signature1) when none is set.
        /// </summary>
        string _fieldName;

        public PdfSigner(PdfReader reader, Stream outputStream, StampingProperties properties)
        {
            _reader = reader;
            _output = outputStream;
        }

        public void SetFieldName(string fieldName)
        {
            _fieldName = fieldName;
        }

        /// <summary>
        /// Only NOT_CERTIFIED is given, which adds nothing to the document.
        /// </summary>
        public void SetCertificationLevel(int certificationLevel)
        {
        }

        public PdfSignatureAppearance GetSignatureAppearance()
        {
            return _appearance;
        }

        /// <summary>
        /// Writes the document with the signature field, a /Contents gap of estimatedSize bytes and
        /// a /ByteRange of everything else, and puts what the container signs over those ranges
        /// into the gap.
        /// </summary>
        public void SignExternalContainer(IExternalSignatureContainer externalSignatureContainer, int estimatedSize)
        {
            string gap = "<" + new string('0', estimatedSize * 2) + ">";
            byte[] prepared;
            using (PdfSharp.Pdf.PdfDocument document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(_reader.Bytes), PdfDocumentOpenMode.Modify))
            {
                PdfDictionary signDic = new PdfDictionary();
                externalSignatureContainer.ModifySigningDictionary(signDic);
                SharpDictionary signature = new SharpDictionary(document);
                signature.Elements["/Type"] = new PdfSharp.Pdf.PdfName("/Sig");
                foreach (var entry in signDic.Entries)
                {
                    // Each value the container sets is written as a name, whatever its type,
                    // unlike iText, which keeps every entry as the object it was given.
                    signature.Elements["/" + entry.Key] = new PdfSharp.Pdf.PdfName("/" + entry.Value.Value);
                }
                signature.Elements["/M"] = new PdfDate(DateTime.Now);
                signature.Elements["/ByteRange"] = new PdfLiteral(ByteRangePlaceholder);
                signature.Elements["/Contents"] = new PdfLiteral(gap);
                document.Internals.AddObject(signature);

                PdfSharp.Pdf.PdfPage page = document.Pages[0];
                SharpDictionary field = new SharpDictionary(document);
                field.Elements["/FT"] = new PdfSharp.Pdf.PdfName("/Sig");
                field.Elements["/T"] = new PdfString(_fieldName);
                field.Elements["/V"] = signature.Reference;
                field.Elements["/Type"] = new PdfSharp.Pdf.PdfName("/Annot");
                field.Elements["/Subtype"] = new PdfSharp.Pdf.PdfName("/Widget");
                field.Elements["/Rect"] = new PdfArray(document, new PdfInteger(0), new PdfInteger(0), new PdfInteger(0), new PdfInteger(0));
                field.Elements["/F"] = new PdfInteger(132);
                field.Elements["/P"] = page.Reference;
                document.Internals.AddObject(field);
                GetArray(page, "/Annots").Elements.Add(field.Reference);

                SharpDictionary acroForm = document.Internals.Catalog.Elements.GetDictionary("/AcroForm");
                if (acroForm == null)
                {
                    acroForm = new SharpDictionary(document);
                    document.Internals.AddObject(acroForm);
                    document.Internals.Catalog.Elements["/AcroForm"] = acroForm.Reference;
                }
                GetArray(acroForm, "/Fields").Elements.Add(field.Reference);
                acroForm.Elements["/SigFlags"] = new PdfInteger(3);

                MemoryStream saved = new MemoryStream();
                document.Save(saved, false);
                prepared = saved.ToArray();
            }

            string text = Encoding.ASCII.GetString(prepared);
            int rangeAt = text.IndexOf(ByteRangePlaceholder, StringComparison.Ordinal);
            int gapStart = text.IndexOf(gap, StringComparison.Ordinal);
            int gapEnd = gapStart + gap.Length;
            int[] ranges = { 0, gapStart, gapEnd, prepared.Length - gapEnd };
            string byteRange = "[" + string.Join(" ", ranges) + "]";
            Encoding.ASCII.GetBytes(byteRange.PadRight(ByteRangePlaceholder.Length)).CopyTo(prepared, rangeAt);

            WriteSigned(prepared, ranges, externalSignatureContainer, _output);
        }

        /// <summary>
        /// Fills the gap of the signature field named fieldName with what the container signs over
        /// its byte ranges, and writes the whole file to outs.
        /// </summary>
        public static void SignDeferred(PdfDocument document, string fieldName, Stream outs, IExternalSignatureContainer externalSignatureContainer)
        {
            SharpDictionary acroForm = document.Document.Internals.Catalog.Elements.GetDictionary("/AcroForm");
            SharpDictionary field = acroForm?.Elements.GetArray("/Fields").Elements
                .Select(item => (SharpDictionary)(item is PdfReference reference ? reference.Value : item))
                .FirstOrDefault(item => item.Elements.GetString("/T") == fieldName);
            if (field == null)
                throw new ArgumentException("There is no field in the document with the name " + fieldName + ".");

            PdfArray byteRange = field.Elements.GetDictionary("/V").Elements.GetArray("/ByteRange");
            int[] ranges = byteRange.Elements.Select(item => ((PdfInteger)item).Value).ToArray();
            WriteSigned((byte[])document.Reader.Bytes.Clone(), ranges, externalSignatureContainer, outs);
        }

        static void WriteSigned(byte[] file, int[] ranges, IExternalSignatureContainer container, Stream output)
        {
            MemoryStream signedRanges = new MemoryStream();
            signedRanges.Write(file, ranges[0], ranges[1]);
            signedRanges.Write(file, ranges[2], ranges[3]);
            signedRanges.Position = 0;
            byte[] contents = Hex.Encode(container.Sign(signedRanges));

            int gapStart = ranges[0] + ranges[1];
            if (contents.Length > ranges[2] - gapStart - 2)
                throw new IOException("The signature container does not fit in the space reserved for it.");
            contents.CopyTo(file, gapStart + 1);
            output.Write(file, 0, file.Length);
        }

        static PdfArray GetArray(SharpDictionary dictionary, string key)
        {
            PdfArray array = dictionary.Elements.GetArray(key);
            if (array == null)
            {
                array = new PdfArray(dictionary.Owner);
                dictionary.Elements[key] = array;
            }
            return array;
        }
    }
}
