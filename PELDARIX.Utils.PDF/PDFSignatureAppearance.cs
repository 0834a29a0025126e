using System.Drawing;
using System.Drawing.Text;

namespace PELDARIX.Utils.PDF
{
    /// <summary>
    /// Provides signature appearance and signing options.
    /// </summary>
    public class PDFSignatureAppearance
    {
        /// <summary>
        /// Should the signature be visible on the document?
        /// </summary>
        public bool IsVisible;

        /// <summary>
        /// Signature appearance width (points).
        /// </summary>
        public float W;

        /// <summary>
        /// Signature appearance height (points).
        /// </summary>
        public float H;

        /// <summary>
        /// Horizontal position of the lower left corner
        /// </summary>
        public float X;

        /// <summary>
        /// Vertical position of the lower left corner
        /// </summary>
        public float Y;

        /// <summary>
        /// Page number the signature should be on
        /// </summary>
        public int PageNo = 1;

        /// <summary>
        /// Signature appearance internal text
        /// </summary>
        public string Text;

        /// <summary>
        /// Font face to use for the signature text
        /// </summary>
        public Font Font;

        /// <summary>
        /// Signature appearance font color
        /// </summary>
        public Color FontColor = Color.Black;

        /// <summary>
        /// Image to insert behind signature text (overlay text)
        /// </summary>
        public Image Background;

        /// <summary>
        /// Image to insert over signature text (overlay image)
        /// </summary>
        public Image Graphic;

        /// <summary>
        /// Should upon signing a LTV timestamp signature be added.
        /// </summary>
        public bool IsTimeStamp;

        /// <summary>
        /// Time stamp authority URL
        /// </summary>
        public string TimeStampAuthority;

        /// <summary>
        /// Time stamp authority certificate BLOB
        /// </summary>
        public byte[] TimeStampCertStore;

        /// <summary>
        /// Time stamp authority certificate password
        /// </summary>
        public string TimeStampCertStorePassword;

        /// <summary>
        /// Time stamp login
        /// </summary>
        public string TimeStampLogin;

        /// <summary>
        /// Time stamp password
        /// </summary>
        public string TimeStampPwd;

        /// <summary>
        /// Should the PDF be encrypted
        /// </summary>
        public bool Encrypt;

        /// <summary>
        /// User (document open) password if encrypted (overrides)
        /// </summary>
        public string UserPassword;

        /// <summary>
        /// Owner (security) password if encrypted (overrides)
        /// </summary>
        public string OwnerPassword;
    }
}
