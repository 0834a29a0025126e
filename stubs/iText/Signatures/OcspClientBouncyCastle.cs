// Stand-in for iText 7's OCSP client (not served by the package registry), on BouncyCastle.
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace iText.Signatures
{
    public class OcspClientBouncyCastle
    {
        /// <summary>
        /// The verifier is not used: the response is taken as the responder gives it.
        /// </summary>
        public OcspClientBouncyCastle(object verifier)
        {
        }

        /// <summary>
        /// Asks url, or else the OCSP address in checkCert's authority information access, about
        /// checkCert; gives the encoded basic response when its status is good, otherwise null.
        /// </summary>
        public byte[] GetEncoded(X509Certificate checkCert, X509Certificate issuerCert, string url)
        {
            if (issuerCert == null)
                return null;
            url = url ?? GetOcspUrl(checkCert);
            if (url == null)
                return null;

            CertificateID id = new CertificateID(CertificateID.HashSha1, issuerCert, checkCert.SerialNumber);
            OcspReqGenerator generator = new OcspReqGenerator();
            generator.AddRequest(id);
            OcspResp response = new OcspResp(Http.Post(url, "application/ocsp-request", generator.Generate().GetEncoded()));
            if (response.Status != OcspRespStatus.Successful)
                return null;

            BasicOcspResp basic = (BasicOcspResp)response.GetResponseObject();
            foreach (SingleResp single in basic.Responses)
            {
                if (single.GetCertID().SerialNumber.Equals(checkCert.SerialNumber) && single.GetCertStatus() == CertificateStatus.Good)
                    return basic.GetEncoded();
            }
            return null;
        }

        static string GetOcspUrl(X509Certificate cert)
        {
            Asn1OctetString extension = cert.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
            if (extension == null)
                return null;
            AuthorityInformationAccess access = AuthorityInformationAccess.GetInstance(X509ExtensionUtilities.FromExtensionValue(extension));
            foreach (AccessDescription description in access.GetAccessDescriptions())
            {
                if (description.AccessMethod.Equals(AccessDescription.IdADOcsp) && description.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                    return DerIA5String.GetInstance(description.AccessLocation.Name).GetString();
            }
            return null;
        }
    }
}
