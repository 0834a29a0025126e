// Part of the iText 7 stand-in: the HTTP exchange its OCSP and timestamp clients make.
using System.Net;

namespace iText.Signatures
{
    static class Http
    {
        public static byte[] Post(string url, string contentType, byte[] body)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = contentType;
                return client.UploadData(url, body);
            }
        }
    }
}
