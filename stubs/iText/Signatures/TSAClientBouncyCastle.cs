// Stand-in for iText 7's RFC 3161 timestamp client (not served by the package registry), on
// BouncyCastle.
using System;
using System.IO;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;

namespace iText.Signatures
{
    public class TSAClientBouncyCastle : ITSAClient
    {
        readonly string _url;

        public TSAClientBouncyCastle(string url)
        {
            _url = url;
        }

        /// <summary>
        /// Posts the encoded request to the URL and gives the response body.
        /// </summary>
        protected virtual byte[] GetTSAResponse(byte[] requestBytes)
        {
            return Http.Post(_url, "application/timestamp-query", requestBytes);
        }

        /// <summary>
        /// Asks for a token over a SHA-256 imprint, with a nonce and the TSA certificate, and
        /// checks that the response answers this request.
        /// </summary>
        protected virtual byte[] GetTimeStampToken(byte[] imprint)
        {
            TimeStampRequestGenerator generator = new TimeStampRequestGenerator();
            generator.SetCertReq(true);
            TimeStampRequest request = generator.Generate(TspAlgorithms.Sha256, imprint, new BigInteger(64, new SecureRandom()));

            TimeStampResponse response = new TimeStampResponse(GetTSAResponse(request.GetEncoded()));
            response.Validate(request);
            if (response.TimeStampToken == null)
                throw new IOException("The timestamp authority gave no token: " + response.GetStatusString());
            return response.TimeStampToken.GetEncoded();
        }

        byte[] ITSAClient.GetTimeStampToken(byte[] imprint)
        {
            return GetTimeStampToken(imprint);
        }
    }
}
