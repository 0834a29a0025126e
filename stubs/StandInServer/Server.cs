// Stand-in for the OCSP responder, the timestamp authority and the integration service that the
// signing code reaches over HTTP, all on localhost.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using SyviTra;

namespace StandIn
{
    public class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly SecureRandom _random = new SecureRandom();
        readonly TimeStampTokenGenerator _tokenGenerator;
        readonly ServiceHost _integrationService;
        public readonly string BaseUrl;
        public readonly TestCa Ca;

        /// <summary>
        /// The integration service accepts only login and password.
        /// </summary>
        public Server(int port, string folder, string login, string password)
        {
            BaseUrl = "http://localhost:" + port + "/";
            Ca = new TestCa(BaseUrl, folder);
            _tokenGenerator = new TimeStampTokenGenerator(Ca.TsaKey.Private, Ca.TsaCert, TspAlgorithms.Sha256, "1.2.3.4.1");
            _tokenGenerator.SetCertificates(X509StoreFactory.Create("Certificate/Collection",
                new X509CollectionStoreParameters(new[] { Ca.TsaCert, Ca.CaCert })));

            // Mono's WCF host takes the port on every address, so this listener shares that endpoint.
            _listener.Prefixes.Add("http://+:" + port + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();

            _integrationService = new ServiceHost(new IntegrationService(this, login, password), new Uri(IntegrationServiceUrl));
            _integrationService.AddServiceEndpoint(typeof(IGM24IntegrationService), new BasicHttpBinding(), "");
            _integrationService.Open();
        }

        public string IntegrationServiceUrl => BaseUrl + "GM24WebApp/WebService/GM24IntegrationService.svc";

        public string TsaUrl => BaseUrl + "tsa";

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                byte[] reply;
                try
                {
                    switch (context.Request.Url.AbsolutePath)
                    {
                        case "/ocsp":
                            response.ContentType = "application/ocsp-response";
                            reply = AnswerOcsp(body.ToArray());
                            break;
                        case "/tsa":
                            response.ContentType = "application/timestamp-reply";
                            reply = AnswerTimeStamp(body.ToArray());
                            break;
                        default:
                            response.StatusCode = 404;
                            return;
                    }
                }
                catch (Exception)
                {
                    response.StatusCode = 400;
                    return;
                }
                response.OutputStream.Write(reply, 0, reply.Length);
            }
        }

        /// <summary>
        /// Good for the serials the CA issued, unknown for any other; signed with the CA key.
        /// </summary>
        byte[] AnswerOcsp(byte[] body)
        {
            BasicOcspRespGenerator generator = new BasicOcspRespGenerator(Ca.CaCert.GetPublicKey());
            foreach (Req request in new OcspReq(body).GetRequestList())
            {
                CertificateID id = request.GetCertID();
                bool issued = id.MatchesIssuer(Ca.CaCert) && Ca.IssuedSerials.Contains(id.SerialNumber);
                // Each certificate status is either good, for a serial this CA issued, or unknown;
                // this responder never answers revoked, unlike a real OCSP responder, which
                // reports a revoked certificate as revoked.
                generator.AddResponse(id, issued ? CertificateStatus.Good : new UnknownStatus());
            }
            BasicOcspResp basic = generator.Generate(Ca.SignatureFactory(Ca.CaKey.Private), new[] { Ca.CaCert }, DateTime.UtcNow);
            return new OCSPRespGenerator().Generate(OcspRespStatus.Successful, basic).GetEncoded();
        }

        /// <summary>
        /// Takes a timestamp request wrapped in CMS SignedData by a certificate of the CA; a wrapper
        /// that does not verify is rejected.
        /// </summary>
        byte[] AnswerTimeStamp(byte[] body)
        {
            TimeStampResponseGenerator generator = new TimeStampResponseGenerator(_tokenGenerator, TspAlgorithms.Allowed);
            TimeStampRequest request;
            try
            {
                CmsSignedData wrapper = new CmsSignedData(body);
                IX509Store certificates = wrapper.GetCertificates("Collection");
                var signers = wrapper.GetSignerInfos().GetSigners().Cast<SignerInformation>().ToList();
                if (signers.Count == 0)
                    throw new CmsException("The request is not signed.");
                foreach (SignerInformation signer in signers)
                {
                    X509Certificate cert = certificates.GetMatches(signer.SignerID).Cast<X509Certificate>().First();
                    cert.Verify(Ca.CaCert.GetPublicKey());
                    if (!signer.Verify(cert))
                        throw new CmsException("The request's signature does not verify.");
                }
                MemoryStream content = new MemoryStream();
                wrapper.SignedContent.Write(content);
                request = new TimeStampRequest(content.ToArray());
            }
            catch (Exception e)
            {
                return generator.GenerateFailResponse(PkiStatus.Rejection, PkiFailureInfo.BadRequest, e.Message).GetEncoded();
            }
            return generator.Generate(request, new BigInteger(64, _random), DateTime.UtcNow).GetEncoded();
        }

        public void Dispose()
        {
            _integrationService.Close();
            _listener.Close();
        }
    }
}
